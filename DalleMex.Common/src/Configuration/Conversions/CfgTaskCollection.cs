/*
 * Builds a name-keyed collection of CfgTask objects from a tasks XML element, with one flag saying
 * whether the tasks run one after another or in parallel. The XML constructor reads the flag
 * first, reporting a bad value as an ArgumentException that names the element path. It then builds
 * one CfgTask for each direct Task child, passing the parent's on-error setting and global
 * properties down to each.
 */
using System;
using System.Xml;
using System.Collections.Specialized;

using System.Diagnostics;
using System.Data.SqlClient;
using System.Web.Services.Protocols;
using System.Xml.Serialization;
using DalleMex.Common.Configuration.PublishingServer;

using log4net;
using log4net.Config;

namespace DalleMex.Common.Configuration.Conversions
{
	/// <summary>A named information entity object collection</summary>
	public class CfgTaskCollection : NameObjectCollectionBase
	{
		bool processSequential = false;
		/// <summary>Process supertask tasks in sequential order or completely parallel</summary>
		public bool ProcessSequential
		{
			get
			{
				return processSequential;
			}
			set
			{
				processSequential = value;
			}
		}

		/// <summary>Constructor</summary>
		public CfgTaskCollection()
		{
		}

		/// <summary>Constructor</summary>
		public CfgTaskCollection(XmlNode node, string parentOnError,
			NameValueCollection globalProperties)
		{
			// A null node leaves an empty collection with ProcessSequential false.
			if (node == null) return;
			string sectionName = "tasks";
			string currentAttribute = "";
			try
			{
				currentAttribute = "@ProcessSequential";
				// Only the value "yes" in any letter case turns the flag on. A missing attribute
				// or any other value leaves it false.
				if (node.Attributes["ProcessSequential"] != null)
					processSequential = string.Equals(node.Attributes["ProcessSequential"].Value, "yes", StringComparison.CurrentCultureIgnoreCase);
			}
			catch
			{
				string path = "";
				try
				{
					// Walks from the node up to the root and prefixes each element name, so Tasks
					// under Config/Job gives "/Config/Job/Tasks". The document node is not an
					// element and is skipped.
					for (XmlNode XN = node; XN != null; XN = XN.ParentNode)
					{
						if (XN.NodeType == XmlNodeType.Element)
						{
							path = "/" + XN.Name + path;
						}
					}
				}
				catch { }
				throw new ArgumentException(string.Format(
					"Invalid or missing configuration settings for {0}: {1}{2}'{3}'.",
					sectionName, currentAttribute, Environment.NewLine, path), path);
			}
			// The relative XPath matches only direct Task children, in document order.
			XmlNodeList cfgs = node.SelectNodes("Task");
			for (int i = 0; i < cfgs.Count; i++)
			{
				CfgTask cfg = new CfgTask(cfgs[i], parentOnError, globalProperties);
				BaseAdd(cfg.Name, cfg);
			}
		}

		/// <summary>Get the named information item by index</summary>
		public CfgTask this[int index]
		{
			get { return (CfgTask)BaseGet(index); }
			set
			{
				// Replacing an item removes it and appends the new one, so it moves to the end of
				// the collection rather than keeping its index.
				BaseRemoveAt(index);
				BaseAdd(value.Name, value);
			}
		}

		/// <summary>Get the named information item by name</summary>
		public CfgTask this[string name]
		{
			// Returns null when no task has that name.
			get { return (CfgTask)BaseGet(name); }
		}

		/// <summary>Add a named information item</summary>
		public void Add(CfgTask task)
		{
			BaseAdd(task.Name, task);
		}

		/// <summary>Remove a named information item</summary>
		public void Remove(CfgTask task)
		{
			// Removes by the task's name, not by reference, so any entry stored under that name
			// goes.
			BaseRemove(task.Name);
		}
	}
}
