/*
 * Models the publication-error mail setting with From, To and DefinitionFile attributes, all free
 * text that defaults to empty. The XmlNode constructor loads the enabled flag and the attributes,
 * and keeps comment and unknown children in order. check inspects only an enabled element. It adds
 * warnings when the recipient is blank, or when the definition file is blank or not found on the
 * machine running the check.
 */
using System;
using System.Xml;
using HNConfiguration.Model;

namespace HNConfiguration.Model.PublishingServer.Smtp
{
	public class HNPublicationError : HNElement
	{
		public const string ElementName	= "PublicationError";
		public const string ElementPath = "/DallemexConfiguration/PublishingServer/Smtp/PublicationError";

		public override string TagName { get { return ElementName;}}
		public override string XPath { get { return ElementPath;}}
			
		public string From { get { return this.attributes["From"].Value;} set {this.attributes["From"].Value = value;}}
		public string To { get { return this.attributes["To"].Value;} set {this.attributes["To"].Value = value;}}
		public string DefinitionFile { get { return this.attributes["DefinitionFile"].Value;} set {this.attributes["DefinitionFile"].Value = value;}}
		
		public HNPublicationError() : base()
		{
			this.attributes.Add(new HNAttribute("From", false, ".*", ""));
			this.attributes.Add(new HNAttribute("To", false, ".*", ""));
			this.attributes.Add(new HNAttribute("DefinitionFile", false, ".*", ""));
		}
		
		public HNPublicationError(XmlNode cfgNode) : this()
		{
			if(cfgNode == null)
				return;

			// A tag name starting with the disabled prefix yields isEnabled false, which later
			// makes check return without adding any warning.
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
		public new HNPublicationError Clone()
		{
			return (HNPublicationError)this.Clone(true);
		}

		public override HNNode Clone(bool deep)
		{
			HNPublicationError newElement = new HNPublicationError();

			newElement.isEnabled = this.isEnabled;
			// The default attributes from the constructor are replaced by clones of this element's
			// attributes, so the values carry over.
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
			if(!this.isEnabled)
				return;

			string msg;

			// SendTo
			if(this.To == "")
			{
				msg = "The SendTo value is not set. Notification message will not be sent on publication error.";
				this.checkInfos.Add(new HNElementCheckInfo(HNElementCheckInfoType.Warning, msg));
			}

			if(this.DefinitionFile == "")
			{
				msg = "The DefinitionFile is not set. Notification message will not be sent on publication error.";
				this.checkInfos.Add(new HNElementCheckInfo(HNElementCheckInfoType.Warning, msg));
			}
			else if(!System.IO.File.Exists(this.DefinitionFile))
			{
				msg = string.Format("The DefinitionFile '{0}' does not exist. Notification message will not be sent on publication error.", this.DefinitionFile);
				this.checkInfos.Add(new HNElementCheckInfo(HNElementCheckInfoType.Warning, msg));
			}
		}
	}
}
