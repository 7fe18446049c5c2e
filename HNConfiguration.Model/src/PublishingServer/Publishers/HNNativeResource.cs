/*
 * Models a NativeResource construction rule as an element with a single Rule attribute that
 * accepts any text and defaults to empty. Parsing keeps comments and wraps every other child as an
 * unknown node, so no child content is lost. Clone(bool) copies the enabled flag and attribute
 * clones onto a new instance, and child clones too when deep. check adds no messages.
 */
using System;
using System.Xml;
using HNConfiguration.Model;

namespace HNConfiguration.Model.PublishingServer.Publishers
{
	public class HNNativeResource : HNElement
	{
		public const string ElementName	= "NativeResource";
		public const string ElementPath = "/DallemexConfiguration/PublishingServer/Publishers/Publisher/ConstructionRules/NativeResource";

		public override string TagName { get { return ElementName;}}
		public override string XPath { get { return ElementPath;}}
		
		public string Rule { get { return this.attributes["Rule"].Value;} set {this.attributes["Rule"].Value = value;}}
		
		public HNNativeResource() : base()
		{
			this.attributes.Add(new HNAttribute("Rule", false, ".*", ""));
		}
		
		public HNNativeResource(XmlNode cfgNode) : this()
		{
			if(cfgNode == null)
				return;

			// The enabled flag comes from the tag name before LoadAttributes reads the attribute
			// values.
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
		public new HNNativeResource Clone()
		{
			return (HNNativeResource)this.Clone(true);
		}

		public override HNNode Clone(bool deep)
		{
			HNNativeResource newElement = new HNNativeResource();

			newElement.isEnabled = this.isEnabled;
			// The list is cleared first because the constructor has already added a default Rule
			// attribute, which the copied one replaces.
			newElement.attributes.Clear();

			for(int i=0, aCount=this.attributes.Count; i<aCount; i++)
				newElement.attributes.Add(this.attributes[i].Clone());

			if(deep)
				for(int i=0, cCount=this.children.Count; i<cCount; i++)
					newElement.AddChild(this.children[i].Clone(deep));

			return newElement;
		}

		/// <summary>
		/// Reports nothing, whether enabled or not, so a NativeResource never adds check messages.
		/// </summary>
		protected override void check()
		{
		}
	}
}
