/*
 * Models a Transformer element with Name, ClassName and AssemblyFile attributes and PublishUsing
 * children. Loading from XML sets the enabled state from the tag prefix, loads the attributes and
 * wraps each child in document order. Clone(bool) rebuilds that structure on a fresh instance.
 * check() tests an enabled transformer against the file system: unless ClassName is "*",
 * AssemblyFile must be set and must name an existing file, otherwise an error is recorded.
 */
using System;
using System.IO;
using System.Collections;
using System.Xml;

using HNConfiguration.Model;
using HNConfiguration.Model.PublishingServer.Transformers;

namespace HNConfiguration.Model.PublishingServer.Transformers
{
	/// <summary>
	/// 設定ノードの基本クラス.
	/// </summary>
	public class HNTransformer : HNElement
	{
		public const string ElementName = "Transformer";
		public const string ElementPath = "/DallemexConfiguration/PublishingServer/Transformers/Transformer";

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

		public string Name
		{
			get
			{
				return attributes["Name"].Value;
			}
			set
			{
				attributes["Name"].Value = value;
			}
		}

		public string ClassName
		{
			get
			{
				return attributes["ClassName"].Value;
			}
			set
			{
				attributes["ClassName"].Value = value;
			}
		}

		public string AssemblyFile
		{
			get
			{
				return attributes["AssemblyFile"].Value;
			}
			set
			{
				attributes["AssemblyFile"].Value = value;
			}
		}

		//==========================================================
		// constructor
		//==========================================================
		/// <summary>
		/// コンストラクター.
		/// </summary>
		public HNTransformer() : base()
		{
			// All three attributes start empty, so a new Transformer fails check() on AssemblyFile
			// until a value is set, unless ClassName is "*".
			attributes.Add(new HNAttribute("Name", false, ".*", ""));
			attributes.Add(new HNAttribute("ClassName", false, ".*", ""));
			attributes.Add(new HNAttribute("AssemblyFile", true, ".*", ""));
		}

		/// <summary>
		/// XMLノードから.
		/// </summary>
		/// <param name="cfgNode"></param>
		public HNTransformer(XmlNode cfgNode) : this()
		{
			// A null node returns with only the default attributes from this().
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
				// Plain and Disabled_ PublishUsing tags build HNPublishUsing; comments and other
				// tags are kept as their own node kinds.
				switch(node.LocalName)
				{
					case "#comment":
						this.AddChild(new HNComment(node));
						break;
					case "PublishUsing":
					case "Disabled_PublishUsing":
						this.AddChild(new HNPublishUsing(node));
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
		public HNTransformer Clone()
		{
			return (HNTransformer)this.Clone(true);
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
			// The copy's default attributes are cleared and replaced by clones of this node's
			// attributes; children are cloned only when deep is true.
			HNTransformer copy = new HNTransformer();
			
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
		/// HNPublishUsing 要素の配列．
		/// </summary>
		public HNPublishUsing[] AllPublishUsingElements
		{
			get
			{
				ArrayList list = new ArrayList();

				for(int i = 0, count = this.children.Count; i < count; i++)
				{
					// Keeps only HNPublishUsing children, in document order; when none match, the
					// result is an empty array.
					if(this.children[i] is HNPublishUsing)
						list.Add(this.children[i]);
				}

				return (HNPublishUsing[])list.ToArray(typeof(HNPublishUsing));
			}
		}

		/// <summary>
		/// hnElement を index に挿入します．既存の hnElement は削除されます．
		/// </summary>
		/// <param name="index"></param>
		/// <param name="hnElement"></param>
		public void Insert(int index, HNPublishUsing hnElement)
		{
			this.InsertChild(index, hnElement);
		}

		/// <summary>
		/// hnElement を子要素に追加します．既存の hnElement は削除されます．
		/// </summary>
		/// <param name="hnElement"></param>
		public void Add(HNPublishUsing hnElement)
		{
			this.AddChild(hnElement);
		}

		/// <summary>
		/// hnElement を削除します．
		/// </summary>
		/// <param name="hnElement"></param>
		public void Remove(HNPublishUsing hnElement)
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

			//--------------------------------------------------
			// Transform に * が指定されていない場合
			if(this.ClassName != "*")
			{
				// AssemblyFile が指定されていない場合
				if(this.AssemblyFile == "")
				{
					// Returning here means an empty AssemblyFile yields one error and skips the
					// File.Exists test below.
					string message = "AssemblyFile is not set. A publication error may occur.";
					this.checkInfos.Add(new HNElementCheckInfo(
						HNConfiguration.Model.HNElementCheckInfoType.Error, message));

					// check を抜ける
					return;
				}

				// AssemblyFile が見つからない場合
				if(!(File.Exists(this.AssemblyFile)))
				{
					// File.Exists resolves a relative path against the current working directory
					// and returns false instead of throwing for inaccessible or malformed paths,
					// so the result depends on where the tool runs. For example, ClassName "X"
					// with AssemblyFile "a.dll" missing from that directory records this error,
					// while ClassName "*" skips both tests.
					string message = string.Format(
						"AssemblyFile '{0}' does not exist. A publication error may occur.",
						this.AssemblyFile);
					this.checkInfos.Add(new HNElementCheckInfo(
						HNConfiguration.Model.HNElementCheckInfoType.Error, message));
				}
			}
		}
	} /* HNTransformer */

} /* HNConfiguration.Model.PublishingServer.Transformers */
