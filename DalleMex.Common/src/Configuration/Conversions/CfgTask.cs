/*
 * Reads one conversion task definition from an XML element into settable properties, or builds an
 * empty one in code. The XML constructor resolves the error policy against the value the caller
 * passes in. It then merges global properties with the task's own, and recursively builds nested
 * tasks through CfgTaskCollection, passing down this task's resolved policy and the same global
 * properties. Any failure while reading becomes an ArgumentException that names the section, the
 * attribute being read at the time and the element's path from the document root. The Type setting
 * is split on demand into a class name and an assembly file name.
 */
using System;
using System.Xml;
using System.Collections.Specialized;

namespace DalleMex.Common.Configuration.Conversions
{
	public class CfgTask
	{
		private string name;
        public string Name { get { return name; } set { name = value; } }

		private string formats;
        public string Formats { get { return formats; } set { formats = value; } }

		private string extensions;
        public string Extensions { get { return extensions; } set { extensions = value; } }

		/// <summary>
		/// Kept when the element has no Timeout attribute.
		/// </summary>
		private int timeout = 600000;
        public int Timeout { get { return timeout; } set { timeout = value; } }

		/// <summary>
		/// Starts as the inherit marker, so a task without an OnError attribute takes its parent's
		/// policy in the XML constructor.
		/// </summary>
		private string onError = HNOnError.Inherit;
        public string OnError { get { return onError; } set { onError = value; } }

		private bool useQueueInfo = true;
        public bool UseQueueInfo { get { return useQueueInfo; } set { useQueueInfo = value; } }

		private string typeSetting;
        public string TypeSetting { get { return typeSetting; } set { typeSetting = value; } }
		/// <summary>
		/// Returns the text before the first comma of TypeSetting, trimmed; "Ns.Conv, Conv" gives
		/// "Ns.Conv". Throws when TypeSetting is null or has no comma, because IndexOf then returns
		/// -1 and Substring rejects a negative length.
		/// </summary>
		public string ClassName { get { string typeSetting = this.typeSetting; typeSetting = typeSetting.Substring(0,typeSetting.IndexOf(',')).Trim(); return typeSetting; } }
		/// <summary>
		/// Returns the text after the first comma, trimmed, with ".dll" appended unless it already
		/// ends with it in any letter case; "Ns.Conv, Conv" gives "Conv.dll". With no comma,
		/// IndexOf gives -1, so the whole string is used.
		/// </summary>
		public string AssemblyFile { get { string typeSetting = this.typeSetting; typeSetting = typeSetting.Substring(typeSetting.IndexOf(',') + 1).Trim(); if(!typeSetting.ToLower().EndsWith(".dll")) typeSetting += ".dll"; return typeSetting; } }

		private string impersonationUsername;
        public string ImpersonationUsername { get { return impersonationUsername; } set { impersonationUsername = value; } }

		private string impersonationPassword;
        public string ImpersonationPassword { get { return impersonationPassword; } set { impersonationPassword = value; } }

		private string impersonationDomain;
        public string ImpersonationDomain { get { return impersonationDomain; } set { impersonationDomain = value; } }

		private NameValueCollection properties;
        public NameValueCollection Properties { get { return properties; } set { properties = value; } }

		private CfgTaskCollection tasks;
        public CfgTaskCollection Tasks { get { return tasks; } set { tasks = value; } }

		/// <summary>
		/// Builds an empty task in code, with empty property and child task collections so callers
		/// can add to them without null checks.
		/// </summary>
		public CfgTask()
        {
			this.properties = new NameValueCollection();
			this.tasks = new CfgTaskCollection();
		}

		/// <summary>
		/// Name, Formats and Type are required: a missing one makes Attributes[...] return null,
		/// the access throws, and the catch turns this into an ArgumentException. currentAttribute
		/// is updated before each read so the message names the setting that failed.
		/// </summary>
		public CfgTask(XmlNode node, string parentOnError, NameValueCollection globalProperties)
		{
			string sectionName = "task";
			string currentAttribute = "";
			try
			{
				currentAttribute = "@Name";
				this.name = node.Attributes["Name"].Value;
				// Set once the name is known, so later errors identify this task by name.
				sectionName = "task '" + this.name + "'";
				currentAttribute = "@Formats";
				this.formats = node.Attributes["Formats"].Value;
				currentAttribute = "@Extensions";
				if(node.Attributes["Extensions"] != null) this.extensions = node.Attributes["Extensions"].Value;
				currentAttribute = "@Timeout";
				// int.Parse throws on non-numeric text, which is reported as an @Timeout error.
				if(node.Attributes["Timeout"] != null) this.timeout = int.Parse(node.Attributes["Timeout"].Value);
				currentAttribute = "@OnError";
				if(node.Attributes["OnError"] != null) this.onError = node.Attributes["OnError"].Value;
				// An explicit "inherit" and a missing attribute are treated alike. The parent
				// value is taken as given.
				if(this.onError == HNOnError.Inherit) this.onError = parentOnError;
				currentAttribute = "@UseQueueInfo";
				// Only the exact, case-sensitive value "no" turns this off; any other value, such
				// as "No" or "false", leaves it true.
				if(node.Attributes["UseQueueInfo"] != null) this.useQueueInfo = (node.Attributes["UseQueueInfo"].Value != "no");
				currentAttribute = "@Type";
				this.typeSetting = node.Attributes[ "Type" ].Value;
				currentAttribute = "@ImpersonationUsername";
				if(node.Attributes["ImpersonationUsername"] != null) this.impersonationUsername = node.Attributes["ImpersonationUsername"].Value;
				currentAttribute = "@ImpersonationPassword";
				if(node.Attributes["ImpersonationPassword"] != null) this.impersonationPassword = node.Attributes["ImpersonationPassword"].Value;
				currentAttribute = "@ImpersonationDomain";
				if(node.Attributes["ImpersonationDomain"] != null) this.impersonationDomain = node.Attributes["ImpersonationDomain"].Value;
				// Global properties are copied first. Task properties are then set, so a task
				// property replaces a global one of the same name.
				this.properties = new NameValueCollection(globalProperties);
				currentAttribute = "Properties/Property";
				XmlNodeList propertyNodes = node.SelectNodes("Properties/Property");
				for(int i = 0, iCount = propertyNodes.Count; i < iCount; i++)
				{
					// Set replaces any value already under the name, so a later Property with a
					// repeated name wins. A Property missing Name or Value throws and is reported
					// as Properties/Property.
					this.properties.Set(propertyNodes[i].Attributes["Name"].Value,propertyNodes[i].Attributes["Value"].Value);
				}
				XmlNode parentTask = node.SelectSingleNode("Tasks");
				// Children receive this task's resolved onError and the original globalProperties,
				// not this task's merged properties. An exception raised while building them is
				// also caught below and reported under this task with the Properties/Property
				// label.
				this.tasks = (parentTask == null ? new CfgTaskCollection() : new CfgTaskCollection(parentTask,onError,globalProperties));
			}
			catch
			{
				string path = "";
				// Errors while building the path are swallowed, so the ArgumentException below is
				// always thrown, at worst with a partial or empty path; a null node gives an empty
				// path.
				try
				{
					// Walks up to the root, prepending each element name and skipping non-element
					// nodes such as the document node; a Task inside Conversions/Tasks yields
					// "/Conversions/Tasks/Task".
					for(XmlNode currentNode = node; currentNode != null; currentNode = currentNode.ParentNode)
					{
						if(currentNode.NodeType == XmlNodeType.Element)
						{
							path = "/" + currentNode.Name + path;
						}
					}
				}
				catch{}
				// The element path also becomes the exception's parameter name.
				throw new ArgumentException(string.Format("Invalid or missing configuration settings for {0}: {1}{2}'{3}'.",sectionName,currentAttribute,Environment.NewLine,path),path);
			}
		}
	}
}
