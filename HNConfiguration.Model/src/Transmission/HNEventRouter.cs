/*
 * Models the event router section with four attributes and child nodes read from the
 * configuration. Parsing takes the enabled flag from the tag name, then the attribute values, then
 * comments and unknown nodes in order. check looks only at the QueueDirectory of an enabled
 * router. It reports an error when the value is blank and an info message when it names no
 * existing directory.
 */
using System;
using System.Xml;
using System.IO;
using System.Xml.Schema;
using HNConfiguration.Model;

namespace HNConfiguration.Model.Transmission
{
	public class HNEventRouter : HNElement
	{
		public const string ResponsibleServiceNames = "HN_ERService";
		public const string ElementName	= "EventRouter";
		public const string ElementPath = "/DallemexConfiguration/Transmission/EventRouter";

		public override string TagName { get { return ElementName;}}
		public override string XPath { get { return ElementPath;}}
			
		public string EventLogName { get { return this.attributes["EventLogName"].Value;} set {this.attributes["EventLogName"].Value = value;}}
		public string ServiceInterval {get {return this.attributes["ServiceInterval"].Value;} set {this.attributes["ServiceInterval"].Value = value;}}
		public string QueueDirectory { get { return this.attributes["QueueDirectory"].Value;} set {this.attributes["QueueDirectory"].Value = value;}}

		public HNEventRouter() : base()
		{
			this.attributes.Add(new HNAttribute("EventLogName", true, ".*", ""));
			// EventLogLevel has no typed property here, yet it is still registered, loaded and
			// cloned, and it can be reached by name through the attributes collection.
			this.attributes.Add(new HNAttribute("EventLogLevel", true, "[0-9]*", ""));
			// This uses the same positive-integer pattern and "5000" default as the filesystem
			// connector's ServiceInterval.
			this.attributes.Add(new HNAttribute("ServiceInterval", false, "[1-9][0-9]*", "5000"));
			this.attributes.Add(new HNAttribute("QueueDirectory", false, ".*", ""));
		}
		
		public HNEventRouter(XmlNode cfgNode) : this()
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
		public new HNEventRouter Clone()
		{
			return (HNEventRouter)this.Clone(true);
		}

		public override HNNode Clone(bool deep)
		{
			HNEventRouter newElement = new HNEventRouter();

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
			if(!this.isEnabled)
				return;

			string msg;
					
			// QueueDirectory
			if(this.QueueDirectory == "")
			{
				msg = "The QueueDirectory is not set.";
				this.checkInfos.Add(new HNElementCheckInfo(HNElementCheckInfoType.Error, msg));
			}
			else if(!Directory.Exists(this.QueueDirectory))
			{
				msg = string.Format("The QueueDirectory '{0}' does not exist. The directory will be created automatically.", this.QueueDirectory);
				this.checkInfos.Add(new HNElementCheckInfo(HNElementCheckInfoType.Info, msg));
			}
		}
	}
}
