/*
 * Models a TransformedLinkExternal element that has one DefaultRule attribute and a list of Link
 * children. The XmlNode constructor takes the enabled state from the tag prefix, loads the
 * attributes and wraps each child in document order. Clone(bool) rebuilds that structure on a new
 * instance, and AllLinks, Insert, Add and Remove give typed access to the Link children. check()
 * records no findings.
 */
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
	public class HNTransformedLinkExternal : HNElement
	{
		public const string ElementName = "TransformedLinkExternal";
		public const string ElementPath = "/DallemexConfiguration/PublishingServer/Publishers/Publisher/ConstructionRules/TransformedLinkExternal";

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

		public string DefaultRule
		{
			get
			{
				return attributes["DefaultRule"].Value;
			}
			set
			{
				attributes["DefaultRule"].Value = value;
			}
		}

		//==========================================================
		// constructor
		//==========================================================
		/// <summary>
		/// コンストラクター.
		/// </summary>
		public HNTransformedLinkExternal() : base()
		{
			// DefaultRule starts empty; the DefaultRule property reads and writes this entry by
			// name.
			attributes.Add(new HNAttribute("DefaultRule", false,
				".*", ""));
		}

		/// <summary>
		/// XMLノードから.
		/// </summary>
		/// <param name="cfgNode"></param>
		public HNTransformedLinkExternal(XmlNode cfgNode) : this()
		{
			// A null node returns with only the default attribute from this().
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
				// Plain and Disabled_ Link tags both become HNLink; comments and any other tag are
				// kept as their own node kinds so they stay in the child list.
				switch(node.LocalName)
				{
					case "#comment":
						this.AddChild(new HNComment(node));
						break;
					case "Link":
					case "Disabled_Link":
						this.AddChild(new HNLink(node));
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
		public HNTransformedLinkExternal Clone()
		{
			return (HNTransformedLinkExternal)this.Clone(true);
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
			// Built with the parameterless constructor, whose default DefaultRule entry is cleared
			// below so only the clones of this node's attributes remain.
			HNTransformedLinkExternal copy = new HNTransformedLinkExternal();
			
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
					// Each child clones itself with the same deep flag, so the whole subtree is
					// copied.
					copy.AddChild(this.children[i].Clone(deep));
				}
			}

			return copy;
		}

		//==========================================================
		//==========================================================

		/// <summary>
		/// HNLink 要素の配列．
		/// </summary>
		public HNLink[] AllLinks
		{
			get
			{
				ArrayList list = new ArrayList();

				for(int i = 0, count = this.children.Count; i < count; i++)
				{
					// Comment and unknown children are skipped; only HNLink instances reach the
					// array, in document order.
					if(this.children[i] is HNLink)
						list.Add(this.children[i]);
				}

				return (HNLink[])list.ToArray(typeof(HNLink));
			}
		}

		/// <summary>
		/// hnElement を index に挿入します．既存の hnElement は削除されます．
		/// </summary>
		/// <param name="index"></param>
		/// <param name="hnElement"></param>
		public void Insert(int index, HNLink hnElement)
		{
			this.InsertChild(index, hnElement);
		}

		/// <summary>
		/// hnElement を子要素に追加します．既存の hnElement は削除されます．
		/// </summary>
		/// <param name="hnElement"></param>
		public void Add(HNLink hnElement)
		{
			this.AddChild(hnElement);
		}

		/// <summary>
		/// hnElement を削除します．
		/// </summary>
		/// <param name="hnElement"></param>
		public void Remove(HNLink hnElement)
		{
			this.RemoveChild(hnElement);
		}

		//==========================================================
		// overrides
		//==========================================================

		protected override void check()
		{
		}

	} /* HNTransformedLinkExternal */

} /* HNConfiguration.Model.PublishingServer.Publishers */
