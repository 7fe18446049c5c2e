using System;
using System.Collections.Specialized;
using System.Xml;

namespace DalleMex.Common.Configuration.Conversions
{
	/// <summary>
	/// Represents the Conversion Engine's "DalleMexConfiguration/ConversionEngine/ConversionCollection/Conversion" element.		
	/// </summary>
	public class CfgConversion
	{	
		#region volatile
		private string name;
		private string extensions = "";
		private string restrictionMatcher = "";
		private int timeout = 10 * 60 * 1000;
		private string onError	= "stop";
		private bool deleteAfterFinish = false;
		private string ensuredFormats = "";
		private string typeSetting;
		private StringCollection xmlProcessingInstructions;
		private NameValueCollection properties;
		private CfgTaskCollection tasks;
		#endregion
		
		/// <summary>
		/// The conversion schema name 
		/// </summary>
		public string Name
		{
			get {return name;}
			set {name = value;}
		}
		/// <summary>
		/// List of extensions supported,in case submissions are performed through watchfolders
		/// </summary>
		public string Extensions
		{
			get {return extensions;}
			set {extensions = value;}
		}
		/// <summary>
		/// Rule to be checked for CE to accept the submission in this conversion
		/// </summary>
		public string RestrictionMatcher
		{
			get {return restrictionMatcher;}
			set {restrictionMatcher = value;}
		}
		/// <summary>
		/// Time in milliseconds to wait for the completion of the conversion
		/// </summary>
		public int Timeout
		{
			get {return timeout;}
			set {timeout = value;}
		}
		/// <summary>
		/// Specifies the action to perform if the conversion encounters an error
		/// </summary>
		/// <value>Values must be: Stop, Continue</value>
		public string OnError
		{
			get {return onError;}
			set {onError = value;}
		}
		/// <summary>
		/// Specifies if the watchfolder file must be deleted once the conversion is completed
		/// </summary>
		public bool DeleteAfterFinish
		{
			get {return deleteAfterFinish;}
			set {deleteAfterFinish = value;}
		}
		/// <summary>
		/// Option to just create the ensured formats without conversion, in case the file source is already the same format.
		/// </summary>
		public string EnsuredFormats
		{
			get {return ensuredFormats;}
			set {ensuredFormats = value;}
		}
		/// <summary>
		/// Returns the whole configuration setting.
		/// </summary>
		public string TypeSetting
		{
			get {return typeSetting;}
			set {typeSetting = value;}
		}
		/// <summary>
		/// Gets the class name for the conversion.
		/// </summary>
		public string ClassName
		{
			get 
			{
				string readClass = typeSetting;
				readClass = readClass.Substring(0, readClass.IndexOf(',')).Trim();
				return readClass;
			}
		}
		/// <summary>
		/// Gets the assembly file name used for this conversion.
		/// </summary>
		public string AssemblyFile
		{
			get 
			{
				string readDLL = typeSetting;
				readDLL = readDLL.Substring(readDLL.IndexOf(',') + 1).Trim();
				if(!readDLL.ToLower().EndsWith(".dll"))
					readDLL += ".dll";
				return readDLL;
			}
		}
		/// <summary>
		/// Gets the processing instructions to be inserted in the default xml used for the conversion input.
		/// </summary>
		public StringCollection XmlProcessingInstructions
		{
			get {return xmlProcessingInstructions;}
			set {xmlProcessingInstructions = value;}
		}
		/// <summary>
		/// Gets the name-value pair collection that represents the set of key-value pairs defined for this conversion.
		/// </summary>
		public NameValueCollection Properties
		{
			get {return properties;}
			set {properties = value;}
		}
		/// <summary>
		/// Gets the list of Conversion Tasks supported.
		/// </summary>
		public CfgTaskCollection Tasks
		{
			get {return tasks;}
			set {tasks =  value; }
		}

		/// <summary>
		/// Constructs and initializes a new instance of this class being completely empty so that you may add information programmatically as needed.
		/// </summary>
		public CfgConversion()
		{
			properties = new NameValueCollection();
			xmlProcessingInstructions = new StringCollection();
			tasks = new CfgTaskCollection();
		}
	
		/// <summary>
		/// Constructs and initializes a new instance of this class from the by passing in the XmlNode that represents the  "DallemexConfiguration/ConversionEngine/ConversionCollection/Conversion" configuration XML element.
		/// </summary>
		/// <param name="node">the "DallemexConfiguration/ConversionEngine/ConversionCollection/Conversion" configuration XML element</param>
		/// <param name="globalProperties"> a collection of global properties</param>
		public CfgConversion(XmlNode node, NameValueCollection globalProperties)
		{
			string sectionName = "conversion";
			string lastReadConfigurationProperty = "";
			try
			{
				#region Attributes
				lastReadConfigurationProperty = "@Name";
				name = node.Attributes["Name"].Value;
				sectionName = "conversion '" + name + "'";

				lastReadConfigurationProperty = "@Extensions";
				if (node.Attributes["Extensions"] != null)
					extensions = node.Attributes["Extensions"].Value;

				lastReadConfigurationProperty = "@RestrictionMatcher";
				if (node.Attributes["RestrictionMatcher"] != null)
					restrictionMatcher = node.Attributes["RestrictionMatcher"].Value;
				if (!string.IsNullOrEmpty(restrictionMatcher) && restrictionMatcher.IndexOf('=') == -1)
					throw new Exception("Invalid restriction matcher pattern");

				lastReadConfigurationProperty = "@Timeout"; 
				if (node.Attributes["Timeout"] != null)
					timeout = int.Parse(node.Attributes["Timeout"].Value);

				lastReadConfigurationProperty = "@OnError";
				if (node.Attributes["OnError"] != null)
					onError	= node.Attributes["OnError"].Value;

				lastReadConfigurationProperty = "@DeleteAfterFinish";
				if (node.Attributes["DeleteAfterFinish"] != null)
					deleteAfterFinish = String.Equals(node.Attributes["DeleteAfterFinish"].Value, "yes", StringComparison.CurrentCultureIgnoreCase);

				lastReadConfigurationProperty = "@EnsuredFormats";
				if (node.Attributes["EnsuredFormats"] != null)
					ensuredFormats = node.Attributes["EnsuredFormats"].Value;

				lastReadConfigurationProperty = "@Type";
				typeSetting	= node.Attributes["Type"].Value;
				#endregion
				xmlProcessingInstructions = new StringCollection();
				properties		= new NameValueCollection(globalProperties);
				lastReadConfigurationProperty = "Properties/Property";
				string propertyName, propertyValue;
				XmlNodeList propertyNodes = node.SelectNodes("Properties/Property");	
				for (int i = 0, len = propertyNodes.Count; i < len; i++)
				{
					propertyName  = propertyNodes[i].Attributes["Name"].Value;
					propertyValue = propertyNodes[i].Attributes["Value"].Value;
					if (propertyName.StartsWith("XmlPI"))
						   xmlProcessingInstructions.Add(propertyValue);
					properties.Set(propertyName, propertyValue);
				}
				tasks = new CfgTaskCollection(node.SelectSingleNode("Tasks"), onError, globalProperties);
			}
			catch
			{
				string path = "";
				XmlNode current;
				try
				{
					for(current = node; current != null; current = current.ParentNode)
						if (current.NodeType == XmlNodeType.Element) path = "/" + current.Name + path;
				}
				catch { }
				throw new ArgumentException(String.Format("Invalid or missing configuration settings for {0}: {1}{2}'{3}'.", sectionName, lastReadConfigurationProperty, Environment.NewLine, path), path);
			}
		}	
	}
}
