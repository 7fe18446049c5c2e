/*
 * Models the KnowledgeTransformation element of the configuration file as a set of named,
 * pattern-checked attributes plus a list of child nodes. The default constructor registers every
 * attribute with its pattern and default value. The XML constructor runs that first, then marks
 * the element enabled or disabled from its tag name, overwrites the attributes from the file and
 * wraps each child as a comment, failover or unknown node. Cloning rebuilds the attribute list
 * from copies and can also copy children, and check adds messages about the two directory settings
 * only while the element is enabled.
 */
using System;
using System.IO;
using System.Xml;
using System.Collections;
using HNConfiguration.Model;
using HNConfiguration.Model.PublishingServer.KnowledgeTransformation;

namespace HNConfiguration.Model.PublishingServer
{
	public class HNKnowledgeTransformation : HNElement
	{
		/// <summary>
		/// Several service names are kept in one string, separated by semicolons.
		/// </summary>
		public const string ResponsibleServiceNames	= "HN_KTInputService;RendaLor;HN_KTPublishService";
		
		public const string ElementName	= "KnowledgeTransformation";
		public const string ElementPath = "/DallemexConfiguration/PublishingServer/KnowledgeTransformation";

		public override string TagName { get { return ElementName;}}
		public override string XPath { get { return ElementPath;}}
			
		public string EventLogName { get { return this.attributes["EventLogName"].Value;} set {this.attributes["EventLogName"].Value = value;}}
		public string EventLogLevel	{ get { return this.attributes["EventLogLevel"].Value;} set {this.attributes["EventLogLevel"].Value = value;}}
		public string ServiceInterval { get { return this.attributes["ServiceInterval"].Value;} set {this.attributes["ServiceInterval"].Value = value;}}
		public string Timeout { get { return this.attributes["Timeout"].Value;} set {this.attributes["Timeout"].Value = value;}}
		public string RetryFailedLimit { get { return this.attributes["RetryFailedLimit"].Value;} set {this.attributes["RetryFailedLimit"].Value = value;}}
		public string WorkDirectory { get { return this.attributes["WorkDirectory"].Value;} set {this.attributes["WorkDirectory"].Value = value;}}
		public string OutputDirectory { get { return this.attributes["OutputDirectory"].Value;} set {this.attributes["OutputDirectory"].Value = value;}}
		public string ConversionUrl { get { return this.attributes["ConversionUrl"].Value;} set {this.attributes["ConversionUrl"].Value = value;}}
		public string ContinueOnFail { get { return this.attributes["ContinueOnFail"].Value;} set {this.attributes["ContinueOnFail"].Value = value;}}
		public string ConcurrentRequestsLimit { get { return this.attributes["ConcurrentRequestsLimit"].Value;} set {this.attributes["ConcurrentRequestsLimit"].Value = value;}}
		public string UseFileIO { get { return this.attributes["UseFileIO"].Value;} set {this.attributes["UseFileIO"].Value = value;}}

		public HNKnowledgeTransformation() : base()
		{
			this.attributes.Add(new HNAttribute("EventLogName", true, ".*", ""));
			// EventLogLevel allows digits with leading zeros and an empty value, unlike the
			// stricter numeric settings below.
			this.attributes.Add(new HNAttribute("EventLogLevel", true, "[0-9]*", ""));
			// ServiceInterval, Timeout and ConcurrentRequestsLimit must be whole numbers starting
			// 1-9, so zero and leading zeros fail the pattern; the defaults are 5000, 1800000 and
			// 2.
			this.attributes.Add(new HNAttribute("ServiceInterval", false, "[1-9][0-9]*", "5000"));
			this.attributes.Add(new HNAttribute("Timeout", false, "[1-9][0-9]*", "1800000"));
			// The trailing ? lets RetryFailedLimit be empty as well as a positive number.
			this.attributes.Add(new HNAttribute("RetryFailedLimit", true, @"([1-9][0-9]*)?", "3"));
			this.attributes.Add(new HNAttribute("WorkDirectory", false, ".*", ""));
			this.attributes.Add(new HNAttribute("OutputDirectory", false, ".*", ""));
			this.attributes.Add(new HNAttribute("ConversionUrl", false, ".*", ""));
			// The boolean settings accept only lower-case true or false, or an empty value.
			this.attributes.Add(new HNAttribute("ContinueOnFail", false, @"(true|false)?", "false"));
			this.attributes.Add(new HNAttribute("ConcurrentRequestsLimit", false, "[1-9][0-9]*", "2"));
			this.attributes.Add(new HNAttribute("UseFileIO", false, @"(true|false)?", ""));
			this.attributes.Add(new HNAttribute("WaitForAllFormats", false, @"(true|false)?", "true"));
		}
		
		/// <summary>
		/// Chaining to this() registers every attribute with its default first, so any attribute
		/// missing from the file keeps its default after LoadAttributes.
		/// </summary>
		public HNKnowledgeTransformation(XmlNode cfgNode) : this()
		{
			if(cfgNode == null)
				return;

			// An element whose tag begins with the disabled prefix still loads fully; only
			// isEnabled is cleared.
			this.isEnabled = cfgNode.LocalName.StartsWith(DISABLEDELEMENTPREFIX) ? false : true;
			this.LoadAttributes(cfgNode);
			XmlNodeList children = cfgNode.ChildNodes;

			// Every child is kept in file order, so unrecognised content is carried through as
			// HNUnknownNode instead of being dropped. Whitespace or text nodes, whose LocalName is
			// "#text" or "#whitespace", also land in the default case.
			for(int i=0;i<children.Count;i++)
			{
				string localName = children[i].LocalName;
				
				switch(localName)
				{
					// This literal is the same value as HNComment.UntrimmedName.
					case "#comment":
						this.AddChild(new HNComment(children[i]));
						break;
					// Failover is recognised under both its normal and its disabled name, so a
					// switched-off failover still loads as a typed object.
					case HNFailover.ElementName:
					case HNFailover.DisabledElementName:
						this.AddChild(new HNFailover(children[i]));
						break;
					default:
						this.AddChild(new HNUnknownNode(children[i]));
						break;
				}
			}
		}
		
		// for cloning
		public new HNKnowledgeTransformation Clone()
		{
			// The parameterless clone is always deep, so it copies failover children and comments
			// as well.
			return (HNKnowledgeTransformation)this.Clone(true);
		}

		public override HNNode Clone(bool deep)
		{
			HNKnowledgeTransformation newElement = new HNKnowledgeTransformation();

			newElement.isEnabled = this.isEnabled;
			// The new element already holds the default attributes. NameObjectCollectionBase
			// accepts duplicate keys and a name lookup returns the first match, so without
			// clearing, lookups would return the defaults instead of the copied values.
			newElement.attributes.Clear();

			for(int i=0, aCount=this.attributes.Count; i<aCount; i++)
				newElement.attributes.Add(this.attributes[i].Clone());

			// A shallow clone copies only the enabled flag and the attributes and has no children.
			if(deep)
				for(int i=0, cCount=this.children.Count; i<cCount; i++)
					newElement.AddChild(this.children[i].Clone(deep));

			return newElement;
		}
		
		/// <summary>
		/// Returns a new array on each call, in child order; comments and unknown nodes are left
		/// out.
		/// </summary>
		public HNFailover[] AllFailoverElements
		{
			get
			{
				ArrayList filteredList = new ArrayList();
				
				for(int i=0, count=this.children.Count; i<count; i++)
					if(this.children[i] is HNFailover)
						filteredList.Add(this.children[i]);

				return (HNFailover[])filteredList.ToArray(typeof(HNFailover));
			}
		}
				
		/// <summary>
		/// These typed wrappers accept only HNFailover, so callers cannot add other node kinds
		/// through them.
		/// </summary>
		public void Insert(int index, HNFailover hnElement)
		{
			this.InsertChild(index, hnElement);
		}

		public void Add(HNFailover hnElement)
		{
			this.AddChild(hnElement);
		}

		public void Remove(HNFailover hnElement)
		{
			this.RemoveChild(hnElement);
		}

		/// <summary>
		/// A missing directory is an Error, while a directory that is set but absent is only an
		/// Info, because the converter creates it.
		/// </summary>
		protected override void check()
		{
			// A disabled element adds no check messages, however its directories are set.
			if(!this.isEnabled)
				return;

			string msg;
			
			// WorkDirectory
			if(this.WorkDirectory == "")
			{
				msg = "The WorkDirectory is not set. A publication error may occur.";
				this.checkInfos.Add(new HNElementCheckInfo(HNElementCheckInfoType.Error, msg));
			}
			else if(!Directory.Exists(this.WorkDirectory))
			{
				msg = string.Format("The WorkDirectory '{0}' does not exist. The directory will be created automatically by the converter.", this.WorkDirectory);
				this.checkInfos.Add(new HNElementCheckInfo(HNElementCheckInfoType.Info, msg));
			}
			
			// OutputDirectory
			if(this.OutputDirectory == "")
			{
				msg = "The OutputDirectory is not set. A publication error may occur.";
				this.checkInfos.Add(new HNElementCheckInfo(HNElementCheckInfoType.Error, msg));
			}
			else if(!Directory.Exists(this.OutputDirectory))
			{
				msg = string.Format("The OutputDirectory '{0}' does not exist. The directory will be created automatically by the converter.", this.OutputDirectory);
				this.checkInfos.Add(new HNElementCheckInfo(HNElementCheckInfoType.Info, msg));
			}
		}
	}
}
