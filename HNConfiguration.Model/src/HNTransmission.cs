/*
 * Models the Transmission configuration element. The parameterless constructor creates default
 * attributes, and the XmlNode constructor reads the enabled state, the attributes and the child
 * elements. Children are kept in document order as typed EventRouter, Soap and FiniteStateMachine
 * nodes, and comments and any other tag are wrapped so they stay in the child list. check() counts
 * the enabled direct Soap and FiniteStateMachine children to report errors and warnings against
 * Mode and the installed services. AllowRemoveChildren blocks removing the last enabled
 * EventRouter or FiniteStateMachine while its service is installed.
 */
using System;
using System.Collections;
using System.Xml;

using HNConfiguration.Model.Transmission;

namespace HNConfiguration.Model
{
	/// <summary>
	/// 設定ノードの基本クラス.
	/// </summary>
	public class HNTransmission : HNElement
	{
		/// <summary>
		/// String values for Mode; check() compares Mode against the soap value.
		/// </summary>
		public struct Modes
		{
			public const string File = "file";
			public const string Soap = "soap";
			public const string Ftp = "ftp";
		}

		public const string ResponsibleServiceNames = "HN_ERService;HN_FSMService";

		public const string ElementName = "Transmission";
		public const string ElementPath = "/DallemexConfiguration/Transmission";

		public override string TagName
		{
			get
			{
				return ElementName;
			}
		}

		public override string XPath
		{
			get
			{
				return ElementPath;
			}
		}

		public string DefaultEventLogName
		{
			get
			{
				return attributes["DefaultEventLogName"].Value;
			}
			set
			{
				attributes["DefaultEventLogName"].Value = value;
			}
		}

		public string DefaultEventLogLevel
		{
			get
			{
				return attributes["DefaultEventLogLevel"].Value;
			}
			set
			{
				attributes["DefaultEventLogLevel"].Value = value;
			}
		}

		public string Mode
		{
			get
			{
				return attributes["Mode"].Value;
			}
			set
			{
				attributes["Mode"].Value = value;
			}
		}

		//==========================================================
		// constructor
		//==========================================================
		/// <summary>
		/// コンストラクター.
		/// </summary>
		public HNTransmission() : base()
		{
			// Each attribute that the properties above read by name is created here with its
			// default; Mode starts as "file", the same as Modes.File.
			attributes.Add(new HNAttribute("DefaultEventLogName", true, ".*", "LogDalleMex"));
			attributes.Add(new HNAttribute("DefaultEventLogLevel", true, "[0-9]*", ""));
			attributes.Add(new HNAttribute("Mode", false, "(file|soap|ftp)", "file"));
		}

		/// <summary>
		/// XMLノードから.
		/// </summary>
		/// <param name="cfgNode"></param>
		public HNTransmission(XmlNode cfgNode) : this()
		{
			// A null node returns with only what this() set up.
			if(cfgNode == null)
				return;

			// Enabled/Disabled
			this.isEnabled = !(cfgNode.LocalName.StartsWith(DisabledPrefix));

			// Attribute
			this.LoadAttributes(cfgNode);

			// other nodes
			XmlNodeList nodes = cfgNode.ChildNodes;
			foreach(XmlNode node in nodes)
			{
				// Both the plain form and the Disabled_ form of a tag build the same class, and
				// unmatched tags become HNUnknownNode, so no child is dropped.
				switch(node.LocalName)
				{
					case "#comment":
						this.AddChild(new HNComment(node));
						break;
					case "EventRouter":
					case "Disabled_EventRouter":
						this.AddChild(new HNEventRouter(node));
						break;
					case "Soap":
					case "Disabled_Soap":
						this.AddChild(new HNSoap(node));
						break;
					case "FiniteStateMachine":
					case "Disabled_FiniteStateMachine":
						this.AddChild(new HNFiniteStateMachine(node));
						break;
					default:
						this.AddChild(new HNUnknownNode(node));
						break;
				}
			}
		}

		//==========================================================
		// public methods
		//==========================================================
		/// <summary>
		/// CloneNode(true) と等価．
		/// </summary>
		/// <returns></returns>
		public HNTransmission Clone()
		{
			return (HNTransmission)this.Clone(true);
		}

		//==========================================================
		// overrides
		//==========================================================

		/// <summary>
		/// 複製.
		/// </summary>
		/// <returns></returns>
		public override HNNode Clone(bool deep)
		{
			// The fresh copy's default attributes are cleared and replaced by the Clone() of each
			// attribute on this node, keeping their order. Without deep, the copy gets no
			// children.
			HNTransmission copy = new HNTransmission();
			
			// isEnabled
			copy.isEnabled = this.isEnabled;

			// this attributes
			copy.attributes.Clear();
			for(int i = 0, count = this.attributes.Count; i < count; i++)
			{
				copy.attributes.Add(this.attributes[i].Clone());
			}

			// deep copy
			if(deep)
			{
				for(int i = 0, count = this.children.Count; i < count; i++)
				{
					copy.AddChild(this.children[i].Clone(deep));
				}
			}

			return copy;
		}

		//==========================================================
		//==========================================================

		/// <summary>
		/// HNEventRouter 要素の配列．
		/// </summary>
		public HNEventRouter[] AllEventRouterElements
		{
			get
			{
				// Filters children by runtime type and keeps document order; when none match,
				// ToArray returns a zero-length array, not null.
				ArrayList list = new ArrayList();

				for(int i = 0, count = this.children.Count; i < count; i++)
				{
					if(this.children[i] is HNEventRouter)
						list.Add(this.children[i]);
				}

				return (HNEventRouter[])list.ToArray(typeof(HNEventRouter));
			}
		}

		/// <summary>
		/// hnElement を index に挿入します．既存の hnElement は削除されます．
		/// </summary>
		/// <param name="index"></param>
		/// <param name="hnElement"></param>
		public void Insert(int index, HNEventRouter hnElement)
		{
			this.InsertChild(index, hnElement);
		}

		/// <summary>
		/// hnElement を子要素に追加します．既存の hnElement は削除されます．
		/// </summary>
		/// <param name="hnElement"></param>
		public void Add(HNEventRouter hnElement)
		{
			this.AddChild(hnElement);
		}

		/// <summary>
		/// hnElement を削除します．
		/// </summary>
		/// <param name="hnElement"></param>
		public void Remove(HNEventRouter hnElement)
		{
			this.RemoveChild(hnElement);
		}

		/// <summary>
		/// HNSoap 要素の配列．
		/// </summary>
		public HNSoap[] AllSoapElements
		{
			get
			{
				ArrayList list = new ArrayList();

				for(int i = 0, count = this.children.Count; i < count; i++)
				{
					if(this.children[i] is HNSoap)
						list.Add(this.children[i]);
				}

				return (HNSoap[])list.ToArray(typeof(HNSoap));
			}
		}

		/// <summary>
		/// hnElement を index に挿入します．既存の hnElement は削除されます．
		/// </summary>
		/// <param name="index"></param>
		/// <param name="hnElement"></param>
		public void Insert(int index, HNSoap hnElement)
		{
			this.InsertChild(index, hnElement);
		}

		/// <summary>
		/// hnElement を子要素に追加します．既存の hnElement は削除されます．
		/// </summary>
		/// <param name="hnElement"></param>
		public void Add(HNSoap hnElement)
		{
			this.AddChild(hnElement);
		}

		/// <summary>
		/// hnElement を削除します．
		/// </summary>
		/// <param name="hnElement"></param>
		public void Remove(HNSoap hnElement)
		{
			this.RemoveChild(hnElement);
		}

		/// <summary>
		/// HNFiniteStateMachine 要素の配列．
		/// </summary>
		public HNFiniteStateMachine[] AllFiniteStateMachineElements
		{
			get
			{
				ArrayList list = new ArrayList();

				for(int i = 0, count = this.children.Count; i < count; i++)
				{
					if(this.children[i] is HNFiniteStateMachine)
						list.Add(this.children[i]);
				}

				return (HNFiniteStateMachine[])list.ToArray(typeof(HNFiniteStateMachine));
			}
		}

		/// <summary>
		/// hnElement を index に挿入します．既存の hnElement は削除されます．
		/// </summary>
		/// <param name="index"></param>
		/// <param name="hnElement"></param>
		public void Insert(int index, HNFiniteStateMachine hnElement)
		{
			this.InsertChild(index, hnElement);
		}

		/// <summary>
		/// hnElement を子要素に追加します．既存の hnElement は削除されます．
		/// </summary>
		/// <param name="hnElement"></param>
		public void Add(HNFiniteStateMachine hnElement)
		{
			this.AddChild(hnElement);
		}

		/// <summary>
		/// hnElement を削除します．
		/// </summary>
		/// <param name="hnElement"></param>
		public void Remove(HNFiniteStateMachine hnElement)
		{
			this.RemoveChild(hnElement);
		}

		//==========================================================
		// overrides
		//==========================================================

		protected override void check()
		{
			// このノードが無効の場合は検査しない
			if(!(this.IsEnabled))
				return;

			// 直下の Soap, FiniteStateMachine 要素をカウント
			int countOfSoap = 0;
			// Disabled children are not counted, because IsEnabled is tested before the XPath.
			int countOfFiniteStateMachine = 0;
			for(int i = 0, count = this.children.Count; i < count; i++)
			{
				// Children that are not HNElement are skipped. The XPath of each remaining child
				// decides which counter it feeds, and any other path counts toward neither.
				HNElement childElement = this.children[i] as HNElement;
				if(childElement == null || !(childElement.IsEnabled))
					continue;
				switch(this.children[i].XPath)
				{
					case "/DallemexConfiguration/Transmission/Soap":
						countOfSoap++;
						break;
					case "/DallemexConfiguration/Transmission/FiniteStateMachine":
						countOfFiniteStateMachine++;
						break;
				}
			}

			// Mode が soap なのに Soap がない
			if(this.Mode == "soap")
			{
				// Applies only when Mode is "soap": no enabled Soap child is an error, two or more
				// is a warning, and exactly one adds nothing.
				if(countOfSoap == 0)
				{
					string message = "The Transmission Mode is set to 'Soap' but there is no Soap setting.";
					this.checkInfos.Add(new HNElementCheckInfo(
						HNConfiguration.Model.HNElementCheckInfoType.Error, message));
				}
				else if(countOfSoap > 1)
				{
					string message = "Multiple Soap settings are enabled. The 1st one will be used.";
					this.checkInfos.Add(new HNElementCheckInfo(
						HNConfiguration.Model.HNElementCheckInfoType.Warning, message));
				}
			}

			// FSM サービスがインストールされているのに
			// 直下の FiniteStateMachine 要素がない
			if(HNConfigAdmin.InstalledServiceNames.IndexOf("HN_FSMService") > -1)
			{
				// Checked whenever HNConfigAdmin.InstalledServiceNames reports HN_FSMService,
				// whatever Mode is: no enabled FiniteStateMachine child is an error and more than
				// one is a warning.
				if(countOfFiniteStateMachine == 0)
				{
					string message = "The FiniteStateMachine service is installed but there is no Transmission setting. "
						+ "The service will not run.";
					this.checkInfos.Add(new HNElementCheckInfo(
						HNConfiguration.Model.HNElementCheckInfoType.Error, message));
				}
				else if(countOfFiniteStateMachine > 1)
				{
					string message = "Multiple FiniteStateMachine settings are enabled. The 1st one will be used.";
					this.checkInfos.Add(new HNElementCheckInfo(
						HNConfiguration.Model.HNElementCheckInfoType.Warning, message));
				}
			}
		}

		public override bool AllowRemoveChildren(string childElementPath)
		{
			// このノードが無効の場合は制約しない
			if(!(this.IsEnabled))
				return true;

			// 削除しようとしている子要素の XPath で
			bool allowToRemove = true;
			// Only the EventRouter and FiniteStateMachine paths are restricted; any other path,
			// Soap included, keeps allowToRemove true.
			switch(childElementPath)
			{
				case "/DallemexConfiguration/Transmission/EventRouter":
					allowToRemove = this.allowRemoveEventRouterElements();
					break;
				case "/DallemexConfiguration/Transmission/FiniteStateMachine":
					allowToRemove = this.allowRemoveFiniteStateMachineElements();
					break;
			}

			return allowToRemove;
		}

		private bool allowRemoveEventRouterElements()
		{
			// ER サービスがインストールされていない場合は制約しない
			if(HNConfigAdmin.InstalledServiceNames.IndexOf("HN_ERService") < 0)
				return true;

			// The answer comes from the count of enabled EventRouter children alone. With one
			// enabled it returns false, because removing it would leave none; with zero, or with
			// two or more, it returns true.
			HNEventRouter[] elements = this.AllEventRouterElements;
			int count = 0;

			// IsEnabled==true な要素数をカウント
			for(int i = 0, iCount = elements.Length; i < iCount; i++)
			{
				if(elements[i].IsEnabled)
					count++;
			}

			// IsEnabled==true な要素が 1 つだけ なら
			if(count == 1)
			{
				// その削除を拒否
				return false;
			}
			else
			{
				// 許可
				return true;
			}
		}

		private bool allowRemoveFiniteStateMachineElements()
		{
			// Fsm サービスがインストールされていない場合は制約しない
			if(HNConfigAdmin.InstalledServiceNames.IndexOf("HN_FSMService") < 0)
				return true;

			// Same rule as allowRemoveEventRouterElements, applied to FiniteStateMachine children
			// and gated on HN_FSMService. For example, 2 enabled gives true and 1 gives false.
			HNFiniteStateMachine[] elements = this.AllFiniteStateMachineElements;
			int count = 0;

			// IsEnabled==true な要素数をカウント
			for(int i = 0, iCount = elements.Length; i < iCount; i++)
			{
				if(elements[i].IsEnabled)
					count++;
			}

			// IsEnabled==true な要素が 1 つだけ なら
			if(count == 1)
			{
				// その削除を拒否
				return false;
			}
			else
			{
				// 許可
				return true;
			}
		}
	} /* HNTransmission */

} /* HNConfiguration.Model */
