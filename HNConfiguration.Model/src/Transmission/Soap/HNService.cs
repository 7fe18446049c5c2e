/*
 * Models a Soap Service element with a single Url attribute. Its only typed children are comments,
 * and any other child is wrapped as an unknown node. The XmlNode constructor reads the enabled
 * state, the attributes and the children, Clone(bool) copies them onto a new instance, and check()
 * records nothing.
 */
using System;
using System.Xml;

using HNConfiguration.Model;
using HNConfiguration.Model.Transmission.Soap;

namespace HNConfiguration.Model.Transmission.Soap
{
	/// <summary>
	/// 設定ノードの基本クラス.
	/// </summary>
	public class HNService : HNElement
	{
		public const string ElementName = "Service";
		public const string ElementPath = "/DallemexConfiguration/Transmission/Soap/Service";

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

		public string Url
		{
			get
			{
				return attributes["Url"].Value;
			}
			set
			{
				attributes["Url"].Value = value;
			}
		}

		//==========================================================
		// constructor
		//==========================================================
		/// <summary>
		/// コンストラクター.
		/// </summary>
		public HNService() : base()
		{
			// Url starts from a fixed local default rather than an empty string, and the Url
			// property reads and writes this entry.
			attributes.Add(new HNAttribute("Url", false, ".*", "http://localhost"));
		}

		/// <summary>
		/// XMLノードから.
		/// </summary>
		/// <param name="cfgNode"></param>
		public HNService(XmlNode cfgNode) : this()
		{
			// A null node returns with only the default Url from this().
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
				switch(node.LocalName)
				{
					case "#comment":
						this.AddChild(new HNComment(node));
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
		/// CloneNode(false) と等価．
		/// </summary>
		/// <returns></returns>
		public HNService Clone()
		{
			// Unlike the other elements' Clone(), this one passes false, so the copy carries the
			// attributes and the enabled state but none of the comment or unknown children.
			return (HNService)this.Clone(false);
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
			// The copy's default Url entry is cleared below and replaced by clones of this node's
			// attributes.
			HNService copy = new HNService();
			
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

		protected override void check()
		{
		}
	} /* HNService */

} /* HNConfiguration.Model.Transmission.Soap */
