/*
 * Describes a publisher: its name, database type, class name and assembly file, its retry and
 * error options, every raw attribute, and an HNConstructionRuleSet. The rule set holds URL
 * construction rules plus broken-link check settings for each link type. The parameterless
 * constructor fills in fixed defaults. The XML constructor starts from a default rule set and
 * overwrites it from the publisher element and its ConstructionRules children. Required values are
 * read without null checks, so a missing one throws. The catch then reports an ArgumentException
 * naming the publisher, the last setting attempted and the element's path. The nested collections
 * resolve rules by link type and fall back to a "*" default.
 */
namespace DalleMex.Common.Configuration.PublishingServer
{
  using System;
  using System.Collections;
  using System.Collections.Specialized;
  using System.Xml;

  /// <remarks>
  /// example of Xml representation of a publisher:
  /// <code>
  /// 
  /// <!-- DalleMex Publisher MSSQL/Crawler Publisher EXT3 -->
  /// <publisher Name="*" DatabaseType="MSSQL" ClassName="DalleMex.KnowledgeTransformation.Publisher.HNPublisherMsSql" AssemblyFile=".\Publisher\MsSql\HNPublisherMsSql.dll">
  ///   <ConstructionRules DefaultLinkHandler="link.aspx">
  ///     <NativeResource Rule="./src.aspx?ID=%@topicid%&amp;AN=%@attachmentname%"/>
  ///     <NativeStartfile Rule="./Autostart.aspx?ID=%@topicid%"/>
  ///     <TransformedResource Rule="../Source.aspx?ID=%@topicid%&amp;AN=%@attachmentname%"/>
  ///     <TransformedLinkInternal Rule="../%@linkhandler%?DOC_UNID=%@topicid%&amp;%@param%"/>
  ///     <TransformedLinkExternal DefaultRule="../%@linkhandler%?DB=%@param1%&amp;PT=%@param2%&amp;DH=%@param3%&amp;%@param4%">
  ///       <Link Type="doc" Rule="../%@linkhandler%?DB=%@param1%&amp;PT=2&amp;DH=%@param2%" Connection="Data Source=dbserver.example;User ID=user;Password=&lt;password&gt;" SearchCondition="select count(*) from HN_T_MASTERVIEW_DOCUMENT where MAST_DOCUMENT_UNID = '{%@param3%}'"/>
  ///       <Link Type="topic" Rule="../%@linkhandler%?DB=%@param1%&amp;PT=3&amp;DH=%@param2%&amp;DOC_UNID=%@param3%" Connection="Data Source=dbserver.example;User ID=user;Password=&lt;password&gt;" SearchCondition="select count(*) from HN_T_MASTERVIEW_TOPIC where MAST_TOPIC_UNID = '{%@param3%}'"/>
  ///       <Link Type="qce" Rule="%@param4%" Connection="Data Source=dbserver.example;User ID=user;Password=&lt;password&gt;" SearchCondition="select count(*) from HN_T_MASTERVIEW_QUERYVIEW where MAST_QUERYVIEW_GUID = '%@param1%'"/>
  ///     </TransformedLinkExternal>
  ///     <TransformedPopup Url="../ScriptLibrary/popup.js"/>
  ///     <TransformedPng Url="../ScriptLibrary/pngFix.js"/>
  ///   </ConstructionRules>
  /// </publisher>
  /// </code>
  /// </remarks>
  public class HNPublisher
  {
    public HNPublisher()
    {
			_Name = "*";
			_DatabaseType = "MsSql";
			_ClassName = "DalleMex.KnowledgeTransformation.Publisher.HNPublisherMsSql";
			_AssemblyFile = ".\\Publisher\\MsSql\\HNPublisherMsSql.dll";
			// The rule set starts with its own built-in defaults, including the "*" external link
			// rule.
			_ConstructionRule = new HNConstructionRuleSet();

      properties=new NameValueCollection();
    }

    public HNPublisher(XmlNode node)
    {
      string location = "publisher";
      string item = "";

			// Created before parsing so that the rule set's defaults, such as the "*" rule, exist
			// before the XML values replace them.
			_ConstructionRule = new HNConstructionRuleSet();

      properties=new NameValueCollection();

      try
      {
        // get collection of basic settings
        item = "@Name";
				_Name = node.Attributes["Name"].Value;

        // From here on, error messages name the publisher, e.g. "publisher '*'".
        location = "publisher '"+Name+"'";

        // Copies every attribute of the element, including Name and DatabaseType, so settings
        // without a dedicated property can still be reached through Properties.
        for(int j=0,l=node.Attributes.Count;j<l;j++)
        {
          properties.Add(node.Attributes[j].LocalName,node.Attributes[j].Value);
        }

				// get collection of database name, assembly file and class name
        item = "@DatabaseType";
				_DatabaseType = node.Attributes["DatabaseType"].Value;

        item = "@ClassName";
				_ClassName = node.Attributes["ClassName"].Value;

        item = "@AssemblyFile";
				_AssemblyFile = node.Attributes["AssemblyFile"].Value;

				// get the retry limit - optional and can be unspecified
				item = "@RetryLimit";
				// RetryLimit and RetryDelay are optional: a missing or non-numeric value is
				// ignored, and the defaults of 1 and 60000 stay.
				try{if(node.Attributes["RetryLimit"]!=null) {
					retryLimit=Int32.Parse(node.Attributes["RetryLimit"].Value);
				}}catch{}

				item = "@RetryDelay";
				try{if(node.Attributes["RetryDelay"]!=null) {
					retryDelay=Int32.Parse(node.Attributes["RetryDelay"].Value);
				}}catch{}

				item = "@OnError";
				// OnError is kept as the given text without validation; when absent it stays
				// "stop".
				if(node.Attributes["OnError"]!=null) {
					onError=node.Attributes["OnError"].Value;
				}

				// get a collection of construction rule settings
        item="@DefaultLinkHandler";
				// SelectSingleNode returns null when the attribute is absent, so each of these
				// required rule values throws and is reported with the path held in item.
				_ConstructionRule.DefaultLinkHandler = node.SelectSingleNode("ConstructionRules/@DefaultLinkHandler").Value;

        item="ConstructionRules/NativeResource/@Rule";
				_ConstructionRule.NativeResource = node.SelectSingleNode("ConstructionRules/NativeResource/@Rule").Value;

        item="ConstructionRules/NativeStartfile/@Rule";
				_ConstructionRule.NativeStartfile = node.SelectSingleNode("ConstructionRules/NativeStartfile/@Rule").Value;

        item="ConstructionRules/TransformedResource/@Rule";
				_ConstructionRule.TransformedResource = node.SelectSingleNode("ConstructionRules/TransformedResource/@Rule").Value;

        item="ConstructionRules/TransformedLinkInternal/@Rule";
				_ConstructionRule.TransformedLinkInternal = node.SelectSingleNode("ConstructionRules/TransformedLinkInternal/@Rule").Value;



        // get construction rule settings and broken link settings for TransformedLinkExternal set
        item="ConstructionRules/TransformedLinkExternal/@DefaultRule";
				// DefaultRule replaces the built-in "*" rule, which the indexer falls back to for
				// link types without their own rule.
				_ConstructionRule.TransformedLinkExternal["*"] = node.SelectSingleNode("ConstructionRules/TransformedLinkExternal/@DefaultRule").Value;

        item="ConstructionRules/TransformedLinkExternal/Link";
				XmlNodeList linklist=node.SelectNodes("ConstructionRules/TransformedLinkExternal/Link");

        // iterate trough Link elements
        string connectionString="";
        string checkQueryString="";

        // The rule and the broken-link settings are stored under the same Type, and both Add
        // methods ignore a repeated Type, so the first Link of each type wins.
        foreach(XmlNode linkelement in linklist)
        {
          string type;
					string rule;

          item="ConstructionRules/TransformedLinkExternal/Link/@Type";
          // Type and Rule are required on each Link; a missing one throws and is reported under
          // the Link path.
          type = linkelement.Attributes["Type"].Value;

          item="ConstructionRules/TransformedLinkExternal/Link/@Rule";
          rule = linkelement.Attributes["Rule"].Value;

					_ConstructionRule.TransformedLinkExternal.Add(type, rule);

          item="ConstructionRules/TransformedLinkExternal/Link/@Connection";
          // Connection and SearchCondition are optional and become empty strings when absent.
          connectionString = linkelement.Attributes["Connection"]!=null
            ?linkelement.Attributes["Connection"].Value
            :"";

          item="ConstructionRules/TransformedLinkExternal/Link/@SearchCondition";
          checkQueryString = linkelement.Attributes["SearchCondition"]!=null
            ?linkelement.Attributes["SearchCondition"].Value
            :"";

          _ConstructionRule.BrokenLinkSettings.Add(type, connectionString, checkQueryString);

        }

        item="ConstructionRules/TransformedPopup/@Url";
				// The Popup and Png URLs are required, like the other rule values.
				_ConstructionRule.TransformedPopupUrl = node.SelectSingleNode("ConstructionRules/TransformedPopup/@Url").Value;
 
        item="ConstructionRules/TransformedPng/@Url";
				_ConstructionRule.TransformedPngUrl = node.SelectSingleNode("ConstructionRules/TransformedPng/@Url").Value;
     
      }
      catch
      {
        string xpos="";
        try
        {
          // Builds the element path from the root down, skipping ancestors that are not elements.
          for(XmlNode current=node;current!=null;current=current.ParentNode)
          {
            if(current.NodeType==XmlNodeType.Element){xpos="/"+current.Name+xpos;}
          }
        }
        catch{}
				// Reports the publisher, the setting being read and the element path, and passes
				// the path as the parameter name.
				throw new ArgumentException(String.Format("Invalid or missing configuration settings for {0}: {1}{2}'{3}'.",location,item,Environment.NewLine,xpos),xpos);
      }



    }



    private string _Name;
    public string Name 
    {
      get {return _Name;}
      set {_Name = value;}
    }

    private string _DatabaseType;
		public string DatabaseType 
		{
			get {return _DatabaseType;}
			set {_DatabaseType = value;}
		}

		private string _ClassName;
    public string ClassName 
    {
      get {return _ClassName;}
      set {_ClassName = value;}
    }

    private string _AssemblyFile;
    public string AssemblyFile 
    {
      get {return _AssemblyFile;}
      set {_AssemblyFile = value;}
    }


    /// <summary>
    /// These defaults apply to both constructors and remain when the XML leaves the attributes out.
    /// </summary>
    private int retryLimit=1;
		public int RetryLimit 
		{
			get {return retryLimit;}
			set {retryLimit = value;}
		}
		private int retryDelay=60000;
		public int RetryDelay 
		{
			get {return retryDelay;}
			set {retryDelay = value;}
		}

		private string onError="stop";
		public string OnError 
		{
			get {return onError;}
			set {onError = value;}
		}


    /// <summary>
    /// Raw attribute name/value pairs, which stay empty after the parameterless constructor.
    /// </summary>
    private NameValueCollection properties;
    public NameValueCollection Properties
    { get { return properties; } set { properties=value; } }


		#region START Construction Rule Set object
    private HNConstructionRuleSet _ConstructionRule;

		public HNConstructionRuleSet ConstructionRule 
		{
			get {return _ConstructionRule;}
			set {_ConstructionRule = value;}
		}
	


		public class HNConstructionRuleSet
		{
			public HNConstructionRuleSet() 
			{
				DefaultLinkHandler = "link.aspx";
				NativeResource = "./src.aspx?ID=%@topicid%&AN=%@attachmentname%";
				NativeStartfile = "./Autostart.aspx?ID=%@topicid%";
				TransformedResource = "../src.aspx?ID=%@topicid%&AN=%@attachmentname%";
				TransformedLinkInternal = "../%@linkhandler%?DOC_UNID=%@topicid%&%@param%";
				TransformedLinkExternal = new HNConstructionRuleCollection();
				// The "*" entry is the fallback rule returned for any link type that has no rule
				// of its own.
				TransformedLinkExternal["*"]="../%@linkhandler%?DB=%@param1%&PT=%@param2%&DH=%@param3%&%@param4%";
				TransformedPopupUrl = "../GlobalResources/popup.js";
				TransformedPngUrl = "../GlobalResources/pngfix.js";

				// make the brokenlinksettings collection
				_BrokenLinkSettings = new HNBrokenLinkSettingCollection();
			}


			private string _DefaultLinkHandler;

			public string DefaultLinkHandler 
			{
				get {return _DefaultLinkHandler;}
				set {_DefaultLinkHandler = value;}
			}
		

			private string _NativeResource;

			public string NativeResource 
			{
				get {return _NativeResource;}
				set {_NativeResource = value;}
			}
		

			private string _NativeStartfile;

			public string NativeStartfile 
			{
				get {return _NativeStartfile;}
				set {_NativeStartfile = value;}
			}
		

			private string _TransformedResource;

			public string TransformedResource 
			{
				get {return _TransformedResource;}
				set {_TransformedResource = value;}
			}
		

			private string _TransformedLinkInternal;

			public string TransformedLinkInternal 
			{
				get {return _TransformedLinkInternal;}
				set {_TransformedLinkInternal = value;}
			}
		

			private HNConstructionRuleCollection _TransformedLinkExternal;

			public HNConstructionRuleCollection TransformedLinkExternal 
			{
				get {return _TransformedLinkExternal;}
				set {_TransformedLinkExternal = value;}
			}
		


			private string _TransformedPopupUrl;

			public string TransformedPopupUrl 
			{
				get {return _TransformedPopupUrl;}
				set {_TransformedPopupUrl = value;}
			}
		

			private string _TransformedPngUrl;

			public string TransformedPngUrl 
			{
				get {return _TransformedPngUrl;}
				set {_TransformedPngUrl = value;}
			}
		

			private HNBrokenLinkSettingCollection _BrokenLinkSettings;

			public HNBrokenLinkSettingCollection BrokenLinkSettings 
			{
				get {return _BrokenLinkSettings;}
				set {_BrokenLinkSettings = value;}
			}
		




			/// <summary>
			/// Maps link types to rules in a StringDictionary, which compares keys
			/// case-insensitively, so "Doc" and "doc" share one entry.
			/// </summary>
			public class HNConstructionRuleCollection 
			{
				StringDictionary constructionRules = new System.Collections.Specialized.StringDictionary();

				public HNConstructionRuleCollection() 
				{
				}

				public String this[string type]
				{
					get
					{
						// Lookup order is the exact type, then the "*" default, then an empty
						// string; e.g. with only "*" and "doc" stored, "topic" returns the "*"
						// rule.
						if(constructionRules.ContainsKey(type) == false)
						{
							// if key not found then return default rule, if no default rule then return empty string
							if(constructionRules.ContainsKey("*") == false)
							{
								return "";
							}
							else
							{
								return constructionRules["*"];
							}
						}
						else
						{
							return constructionRules[type];
						}
					}
					// The setter overwrites an existing rule, unlike Add.
					set
					{
						constructionRules[type] = value;
					}
				}


				public bool Add (string type, string rule) 
				{
					// add a new key, return false when key allready exists
					if(constructionRules.ContainsKey(type) == true)
					{
						return false;
					}
					else
					{
						constructionRules.Add(type, rule);
						return true;
					}
				}


			}



			/// <summary>
			/// Keeps one connection string and check query per link type in a Hashtable, whose keys
			/// are compared case-sensitively by default.
			/// </summary>
			public class HNBrokenLinkSettingCollection 
			{
				private Hashtable brokenLinkSettingCollection = new Hashtable();

				public HNBrokenLinkSettingCollection() 
				{
				}


				/// <summary>
				/// Because this is a value type, the indexer returns a copy; changing its fields
				/// does not update the stored entry, so assign through the indexer setter instead.
				/// </summary>
				public struct HNBrokenLinkSetting
				{
					public string Connection;
					public string SearchCondition;
				}




				public HNBrokenLinkSetting this[string type]
				{
					get
					{
						if(brokenLinkSettingCollection.ContainsKey(type) == false)
						{
							// An unknown type yields a default setting whose Connection and
							// SearchCondition are null, not empty.
							return new HNBrokenLinkSetting();
						}
						else
						{
							return (HNBrokenLinkSetting)brokenLinkSettingCollection[type];
						}
					}
					set
					{
						brokenLinkSettingCollection[type] = value;
					}
				}


				public bool Add (string type, string connection, string searchCondition) 
				{
					// add a new key, return false when key allready exists
					if(brokenLinkSettingCollection.ContainsKey(type) == true)
					{
						return false;
					}
					else
					{
						// The XML constructor passes empty strings for absent attributes, so any
						// type it adds never has null fields.
						HNBrokenLinkSetting brokenLinkSetting = new HNBrokenLinkSetting();
						brokenLinkSetting.Connection = connection;
						brokenLinkSetting.SearchCondition = searchCondition;

						brokenLinkSettingCollection.Add(type, brokenLinkSetting);
						return true;
					}
				}


			}


			#endregion END Construction Rule Set object








		}


  }
}
