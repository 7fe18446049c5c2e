using System;
using System.Collections;
using System.Xml;

using HNConfiguration.Model;
using HNConfiguration.Model.PublishingServer.Publishers;

namespace HNConfiguration.Model.PublishingServer.Publishers
{
	/// <summary>
	/// 設定ノードの基本クラス.
	/// </summary>
	public class HNConstructionRules : HNElement
	{
		public const string ElementName = "ConstructionRules";
		/// <summary>
		/// Child paths under this element extend this string, as in
		/// ConstructionRules/TransformedLinkExternal.
		/// </summary>
		public const string ElementPath = "/DallemexConfiguration/PublishingServer/Publishers/Publisher/ConstructionRules";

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

		public string DefaultLinkHandler
		{
			get
			{
				return attributes["DefaultLinkHandler"].Value;
			}
			set
			{
				attributes["DefaultLinkHandler"].Value = value;
			}
		}

		//==========================================================
		// constructor
		//==========================================================
		/// <summary>
		/// コンストラクター.
		/// </summary>
		public HNConstructionRules() : base()
		{
			// DefaultLinkHandler is the only attribute here, with an empty default.
			attributes.Add(new HNAttribute("DefaultLinkHandler", false,
				".*", ""));
		}

		/// <summary>
		/// XMLノードから.
		/// </summary>
		/// <param name="cfgNode"></param>
		public HNConstructionRules(XmlNode cfgNode) : this()
		{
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
				// Seven typed rule kinds are recognised, each in an enabled and a "Disabled_"
				// form. Adding a new kind needs a case here and an accessor below.
				switch(node.LocalName)
				{
					case "#comment":
						this.AddChild(new HNComment(node));
						break;
					case "NativeResource":
					case "Disabled_NativeResource":
						this.AddChild(new HNNativeResource(node));
						break;
					case "NativeStartfile":
					case "Disabled_NativeStartfile":
						this.AddChild(new HNNativeStartfile(node));
						break;
					case "TransformedResource":
					case "Disabled_TransformedResource":
						this.AddChild(new HNTransformedResource(node));
						break;
					case "TransformedLinkInternal":
					case "Disabled_TransformedLinkInternal":
						this.AddChild(new HNTransformedLinkInternal(node));
						break;
					case "TransformedLinkExternal":
					case "Disabled_TransformedLinkExternal":
						this.AddChild(new HNTransformedLinkExternal(node));
						break;
					case "TransformedPopup":
					case "Disabled_TransformedPopup":
						this.AddChild(new HNTransformedPopup(node));
						break;
					case "TransformedPng":
					case "Disabled_TransformedPng":
						this.AddChild(new HNTransformedPng(node));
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
		public HNConstructionRules Clone()
		{
			// The copy is deep, so the whole rule subtree is duplicated.
			return (HNConstructionRules)this.Clone(true);
		}

		/// <summary>
		/// 複製.
		/// deep: To include the subtree of the current node,
		/// including any text and comment nodes;
		/// false to clone only the node itself and its attributes.
		/// </summary>
		/// <returns>複製されたノード．または null．</returns>
		public override HNNode Clone(bool deep)
		{
			// The typed accessors below filter children by type, so the copy has to keep every
			// child type.
			HNConstructionRules copy = new HNConstructionRules();
			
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
		/// HNNativeResource 要素の配列．
		/// </summary>
		public HNNativeResource[] AllNativeResourceElements
		{
			get
			{
				ArrayList list = new ArrayList();

				for(int i = 0, count = this.children.Count; i < count; i++)
				{
					// This is a type test, so a subclass of HNNativeResource would also be
					// returned here.
					if(this.children[i] is HNNativeResource)
						list.Add(this.children[i]);
				}

				return (HNNativeResource[])list.ToArray(typeof(HNNativeResource));
			}
		}

		/// <summary>
		/// hnElement を index に挿入します．既存の hnElement は削除されます．
		/// </summary>
		/// <param name="index"></param>
		/// <param name="hnElement"></param>
		public void Insert(int index, HNNativeResource hnElement)
		{
			// The index is a position among all children, comments and unknown nodes included.
			this.InsertChild(index, hnElement);
		}

		/// <summary>
		/// hnElement を子要素に追加します．既存の hnElement は削除されます．
		/// </summary>
		/// <param name="hnElement"></param>
		public void Add(HNNativeResource hnElement)
		{
			this.AddChild(hnElement);
		}

		/// <summary>
		/// hnElement を削除します．
		/// </summary>
		/// <param name="hnElement"></param>
		public void Remove(HNNativeResource hnElement)
		{
			this.RemoveChild(hnElement);
		}

		/// <summary>
		/// HNNativeStartfile 要素の配列．
		/// </summary>
		public HNNativeStartfile[] AllNativeStartfileElements
		{
			get
			{
				ArrayList list = new ArrayList();

				for(int i = 0, count = this.children.Count; i < count; i++)
				{
					if(this.children[i] is HNNativeStartfile)
						list.Add(this.children[i]);
				}

				return (HNNativeStartfile[])list.ToArray(typeof(HNNativeStartfile));
			}
		}

		/// <summary>
		/// hnElement を index に挿入します．既存の hnElement は削除されます．
		/// </summary>
		/// <param name="index"></param>
		/// <param name="hnElement"></param>
		public void Insert(int index, HNNativeStartfile hnElement)
		{
			this.InsertChild(index, hnElement);
		}

		/// <summary>
		/// hnElement を子要素に追加します．既存の hnElement は削除されます．
		/// </summary>
		/// <param name="hnElement"></param>
		public void Add(HNNativeStartfile hnElement)
		{
			this.AddChild(hnElement);
		}

		/// <summary>
		/// hnElement を削除します．
		/// </summary>
		/// <param name="hnElement"></param>
		public void Remove(HNNativeStartfile hnElement)
		{
			this.RemoveChild(hnElement);
		}

		/// <summary>
		/// HNTransformedResource 要素の配列．
		/// </summary>
		public HNTransformedResource[] AllTransformedResourceElements
		{
			get
			{
				ArrayList list = new ArrayList();

				for(int i = 0, count = this.children.Count; i < count; i++)
				{
					if(this.children[i] is HNTransformedResource)
						list.Add(this.children[i]);
				}

				return (HNTransformedResource[])list.ToArray(typeof(HNTransformedResource));
			}
		}

		/// <summary>
		/// hnElement を index に挿入します．既存の hnElement は削除されます．
		/// </summary>
		/// <param name="index"></param>
		/// <param name="hnElement"></param>
		public void Insert(int index, HNTransformedResource hnElement)
		{
			this.InsertChild(index, hnElement);
		}

		/// <summary>
		/// hnElement を子要素に追加します．既存の hnElement は削除されます．
		/// </summary>
		/// <param name="hnElement"></param>
		public void Add(HNTransformedResource hnElement)
		{
			this.AddChild(hnElement);
		}

		/// <summary>
		/// hnElement を削除します．
		/// </summary>
		/// <param name="hnElement"></param>
		public void Remove(HNTransformedResource hnElement)
		{
			this.RemoveChild(hnElement);
		}

		/// <summary>
		/// HNTransformedLinkInternal 要素の配列．
		/// </summary>
		public HNTransformedLinkInternal[] AllTransformedLinkInternalElements
		{
			get
			{
				ArrayList list = new ArrayList();

				for(int i = 0, count = this.children.Count; i < count; i++)
				{
					if(this.children[i] is HNTransformedLinkInternal)
						list.Add(this.children[i]);
				}

				return (HNTransformedLinkInternal[])list.ToArray(typeof(HNTransformedLinkInternal));
			}
		}

		/// <summary>
		/// hnElement を index に挿入します．既存の hnElement は削除されます．
		/// </summary>
		/// <param name="index"></param>
		/// <param name="hnElement"></param>
		public void Insert(int index, HNTransformedLinkInternal hnElement)
		{
			this.InsertChild(index, hnElement);
		}

		/// <summary>
		/// hnElement を子要素に追加します．既存の hnElement は削除されます．
		/// </summary>
		/// <param name="hnElement"></param>
		public void Add(HNTransformedLinkInternal hnElement)
		{
			this.AddChild(hnElement);
		}

		/// <summary>
		/// hnElement を削除します．
		/// </summary>
		/// <param name="hnElement"></param>
		public void Remove(HNTransformedLinkInternal hnElement)
		{
			this.RemoveChild(hnElement);
		}

		/// <summary>
		/// HNTransformedLinkExternal 要素の配列．
		/// </summary>
		public HNTransformedLinkExternal[] AllTransformedLinkExternalElements
		{
			get
			{
				ArrayList list = new ArrayList();

				for(int i = 0, count = this.children.Count; i < count; i++)
				{
					// The same element types are also loaded as children in
					// HNTransformedLinkExternal, where they keep their own children.
					if(this.children[i] is HNTransformedLinkExternal)
						list.Add(this.children[i]);
				}

				return (HNTransformedLinkExternal[])list.ToArray(typeof(HNTransformedLinkExternal));
			}
		}

		/// <summary>
		/// hnElement を index に挿入します．既存の hnElement は削除されます．
		/// </summary>
		/// <param name="index"></param>
		/// <param name="hnElement"></param>
		public void Insert(int index, HNTransformedLinkExternal hnElement)
		{
			this.InsertChild(index, hnElement);
		}

		/// <summary>
		/// hnElement を子要素に追加します．既存の hnElement は削除されます．
		/// </summary>
		/// <param name="hnElement"></param>
		public void Add(HNTransformedLinkExternal hnElement)
		{
			this.AddChild(hnElement);
		}

		/// <summary>
		/// hnElement を削除します．
		/// </summary>
		/// <param name="hnElement"></param>
		public void Remove(HNTransformedLinkExternal hnElement)
		{
			this.RemoveChild(hnElement);
		}

		/// <summary>
		/// HNTransformedPopup 要素の配列．
		/// </summary>
		public HNTransformedPopup[] AllTransformedPopupElements
		{
			get
			{
				ArrayList list = new ArrayList();

				for(int i = 0, count = this.children.Count; i < count; i++)
				{
					if(this.children[i] is HNTransformedPopup)
						list.Add(this.children[i]);
				}

				return (HNTransformedPopup[])list.ToArray(typeof(HNTransformedPopup));
			}
		}

		/// <summary>
		/// hnElement を index に挿入します．既存の hnElement は削除されます．
		/// </summary>
		/// <param name="index"></param>
		/// <param name="hnElement"></param>
		public void Insert(int index, HNTransformedPopup hnElement)
		{
			this.InsertChild(index, hnElement);
		}

		/// <summary>
		/// hnElement を子要素に追加します．既存の hnElement は削除されます．
		/// </summary>
		/// <param name="hnElement"></param>
		public void Add(HNTransformedPopup hnElement)
		{
			this.AddChild(hnElement);
		}

		/// <summary>
		/// hnElement を削除します．
		/// </summary>
		/// <param name="hnElement"></param>
		public void Remove(HNTransformedPopup hnElement)
		{
			this.RemoveChild(hnElement);
		}

		/// <summary>
		/// HNTransformedPng 要素の配列．
		/// </summary>
		public HNTransformedPng[] AllTransformedPngElements
		{
			get
			{
				ArrayList list = new ArrayList();

				for(int i = 0, count = this.children.Count; i < count; i++)
				{
					if(this.children[i] is HNTransformedPng)
						list.Add(this.children[i]);
				}

				return (HNTransformedPng[])list.ToArray(typeof(HNTransformedPng));
			}
		}

		/// <summary>
		/// hnElement を index に挿入します．既存の hnElement は削除されます．
		/// </summary>
		/// <param name="index"></param>
		/// <param name="hnElement"></param>
		public void Insert(int index, HNTransformedPng hnElement)
		{
			this.InsertChild(index, hnElement);
		}

		/// <summary>
		/// hnElement を子要素に追加します．既存の hnElement は削除されます．
		/// </summary>
		/// <param name="hnElement"></param>
		public void Add(HNTransformedPng hnElement)
		{
			this.AddChild(hnElement);
		}

		/// <summary>
		/// hnElement を削除します．
		/// </summary>
		/// <param name="hnElement"></param>
		public void Remove(HNTransformedPng hnElement)
		{
			this.RemoveChild(hnElement);
		}

		//==========================================================
		// overrides
		//==========================================================

		protected override void check()
		{
		}
	} /* HNConstructionRules */
} /* HNConfiguration.Model.PublishingServer.Publishers */
