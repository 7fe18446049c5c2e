/*
 * Models the filesystem connector section of the configuration as an element with three text
 * attributes and an ordered list of child nodes. The XmlNode constructor reads the enabled flag
 * and the attributes, then wraps each child as a comment, a watch folder or an unknown node, so
 * the original content is kept in order. Clone(bool) builds a copy starting from the default
 * constructor. check reports an info message when an enabled connector holds no watch folders.
 */
using System;
using System.Xml;
using System.Collections;
using HNConfiguration.Model;
using HNConfiguration.Model.DmsServer.FilesystemConnector;

namespace HNConfiguration.Model.DmsServer
{
	public class HNFilesystemConnector : HNElement
	{
		public const string ResponsibleServiceNames	= "HN FSC";
		
		public const string ElementName	= "FilesystemConnector";
		public const string ElementPath = "/DallemexConfiguration/DmsServer/FilesystemConnector";

		public override string TagName { get { return ElementName;}}
		public override string XPath { get { return ElementPath;}}
			
		public string EventLogName { get { return this.attributes["EventLogName"].Value;} set{this.attributes["EventLogName"].Value = value;}}
		public string EventLogLevel { get { return this.attributes["EventLogLevel"].Value;} set{this.attributes["EventLogLevel"].Value = value;}}
		public string ServiceInterval {get {return this.attributes["ServiceInterval"].Value;} set{this.attributes["ServiceInterval"].Value = value;}}
		
		public HNFilesystemConnector() : base()
		{
			this.attributes.Add(new HNAttribute("EventLogName", true, ".*", ""));
			this.attributes.Add(new HNAttribute("EventLogLevel", true, "[0-9]*", ""));
			// ServiceInterval's pattern describes a positive whole number with no leading zero,
			// and the value starts at "5000" until LoadAttributes replaces it.
			this.attributes.Add(new HNAttribute("ServiceInterval", false, "[1-9][0-9]*", "5000"));
		}
		
		public HNFilesystemConnector(XmlNode cfgNode) : this()
		{
			if(cfgNode == null)
				return;

			// An element name that begins with the disabled prefix marks the connector as
			// disabled, and a disabled connector later makes check return without messages.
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
					case HNWatchFolder.ElementName:
					// Both the normal and the disabled tag name are parsed into a HNWatchFolder,
					// which reads its own enabled state from the node.
					case HNWatchFolder.DisabledElementName:
						this.AddChild(new HNWatchFolder(children[i]));
						break;
					// Any other child, such as text or an unexpected element, is kept as an
					// unknown node rather than dropped.
					default:
						this.AddChild(new HNUnknownNode(children[i]));
						break;
				}
			}
		}
		
		// for cloning
		public new HNFilesystemConnector Clone()
		{
			return (HNFilesystemConnector)this.Clone(true);
		}

		public override HNNode Clone(bool deep)
		{
			HNFilesystemConnector newElement = new HNFilesystemConnector();

			newElement.isEnabled = this.isEnabled;
			// The new instance already holds default attributes from its constructor, so they are
			// cleared and replaced by clones of this element's attributes, values included.
			newElement.attributes.Clear();

			for(int i=0, aCount=this.attributes.Count; i<aCount; i++)
				newElement.attributes.Add(this.attributes[i].Clone());

			if(deep)
				for(int i=0, cCount=this.children.Count; i<cCount; i++)
					newElement.AddChild(this.children[i].Clone(deep));

			return newElement;
		}
		
		public HNWatchFolder[] AllWatchFolderElements
		{
			get
			{
				ArrayList filteredList = new ArrayList();
				
				for(int i=0, count=this.children.Count; i<count; i++)
					if(this.children[i] is HNWatchFolder)
						filteredList.Add(this.children[i]);

				// A fresh array in child order is returned on every call, and it is empty, not
				// null, when no watch folder exists.
				return (HNWatchFolder[])filteredList.ToArray(typeof(HNWatchFolder));
			}
		}
				
		public void Insert(int index, HNWatchFolder hnElement)
		{
			this.InsertChild(index, hnElement);
		}

		public void Add(HNWatchFolder hnElement)
		{
			this.AddChild(hnElement);
		}

		public void Remove(HNWatchFolder hnElement)
		{
			this.RemoveChild(hnElement);
		}

		protected override void check()
		{
			if(!this.isEnabled)
				return;

			string msg;

			// observed watch folders
			int count = 0;
			// Only children whose XPath equals the watch-folder path are counted, so comments and
			// unknown nodes do not satisfy the check.
			for(int i=0, cCount=this.children.Count; i<cCount; i++)
				if(this.children[i].XPath == HNWatchFolder.ElementPath)
					count ++;

			if(count == 0)
			{
				msg = "There is no WatchFolder setting configured to be watched.";
				this.checkInfos.Add(new HNElementCheckInfo(HNElementCheckInfoType.Info, msg));
			}
		}
	}
}
