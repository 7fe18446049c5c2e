/*
 * Models the PublishUsing child of a transformer, whose PublisherName attribute accepts any text
 * and defaults to empty. The XmlNode constructor sets the enabled flag from the tag name, loads
 * the attributes and wraps each child as a comment or an unknown node, in original order.
 * Clone(bool) copies onto a fresh instance, and check reports nothing.
 */
using System;
using System.Xml;
using HNConfiguration.Model;

namespace HNConfiguration.Model.PublishingServer.Transformers
{
	public class HNPublishUsing : HNElement
	{
		public const string ElementName	= "PublishUsing";
		public const string ElementPath = "/DallemexConfiguration/PublishingServer/Transformers/Transformer/PublishUsing";

		public override string TagName { get { return ElementName;}}
		public override string XPath { get { return ElementPath;}}
			
		public string PublisherName { get { return this.attributes["PublisherName"].Value;} set {this.attributes["PublisherName"].Value = value;}}
		
		public HNPublishUsing() : base()
		{
			this.attributes.Add(new HNAttribute("PublisherName", false, ".*", ""));
		}
		
		public HNPublishUsing(XmlNode cfgNode) : this()
		{
			if(cfgNode == null)
				return;

			this.isEnabled = cfgNode.LocalName.StartsWith(DISABLEDELEMENTPREFIX) ? false : true;
			this.LoadAttributes(cfgNode);
			XmlNodeList children = cfgNode.ChildNodes;

			for(int i=0;i<children.Count;i++)
			{
				string localName = children[i].LocalName;
				
				switch(localName)
				{
					case "#comment":
						this.AddChild(new HNComment(children[i]));
						break;
					default:
						this.AddChild(new HNUnknownNode(children[i]));
						break;
				}
			}
		}
		
		// for cloning
		public new HNPublishUsing Clone()
		{
			// The parameterless Clone is always deep, so the children are copied as well.
			return (HNPublishUsing)this.Clone(true);
		}

		public override HNNode Clone(bool deep)
		{
			// The constructor adds a default PublisherName attribute, which the cleared-and-copied
			// set below replaces.
			HNPublishUsing newElement = new HNPublishUsing();

			newElement.isEnabled = this.isEnabled;
			newElement.attributes.Clear();

			for(int i=0, aCount=this.attributes.Count; i<aCount; i++)
				newElement.attributes.Add(this.attributes[i].Clone());

			if(deep)
				for(int i=0, cCount=this.children.Count; i<cCount; i++)
					newElement.AddChild(this.children[i].Clone(deep));

			return newElement;
		}

		protected override void check()
		{
		}
	}
}
