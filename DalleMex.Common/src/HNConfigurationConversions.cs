/*
 * Loads the Conversions section of the shared configuration document into typed settings. The
 * constructor first reads the section's own attributes and turns any failure into an
 * ArgumentException that names the failing attribute. It then builds the conversion service and
 * the conversion collection from the same section. The default event-log name and level are
 * static, so constructing an instance changes them for every reader.
 */
using System;
using System.Reflection;
using System.IO;
using System.Xml;
using System.Data.SqlClient;
using System.Runtime.InteropServices;

using System.Security.Cryptography;
using System.Security.Principal;

using DalleMex.Common;
using DalleMex.Common.Configuration;

using DalleMex.Common.Utilities;
using DalleMex.Common.Configuration.Conversions;

namespace DalleMex.Common
{
	public class HNConfigurationConversions : HNConfiguration
	{
		private string workFolder;
		private string typesDefaultDirectory;

		private XmlNode _ConfigNode;

		/// <summary>
		/// Static defaults, overwritten only when the section carries the matching attribute; when
		/// the attribute is absent, the value left by an earlier construction stays in place.
		/// </summary>
		private static string _DefaultEventLogName = "LogDalleMex";
		private static int _DefaultEventLogLevel = 1;

		///<summary>The name of the folder that is used for the local conversion queue.	  </summary>
		public string						WorkFolder{ get{return workFolder;} set{workFolder = value;}}
		///<summary>Contains a default directory for conversion types.</summary>
		public string						TypesDefaultDirectory{ get{return typesDefaultDirectory;} set{typesDefaultDirectory = value;}}



		public static string DefaultEventLogName { get	{ return _DefaultEventLogName; } }
		public static int	DefaultEventLogLevel { get	{ return _DefaultEventLogLevel; } }


		public XmlNode ConfigNode { get{ return _ConfigNode; } set{ _ConfigNode = value; } }
		

		private HNConversionService						conversionService;
		public HNConversionService ConversionService	{ get{ return conversionService; } }

		private CfgConversionCollection					conversions;
		public CfgConversionCollection Conversions		{ get{ return conversions; } }
		
		
		/// <summary>
		/// Every lookup below goes through ConfigurationXmlDocument from the base class, which must
		/// be available once base() returns.
		/// </summary>
		public HNConfigurationConversions() : base()
		{
			XmlNode					xmlNode;
			
			// node: DallemexConfiguration/Conversions
			xmlNode = ConfigurationXmlDocument.SelectSingleNode("/DallemexConfiguration/Conversions");
			_ConfigNode = xmlNode;		

			// read all properties on their highest level			
			string scope = "conversions";
			string identifier = "";
			try
			{
				XmlNode xmlAttribute;

				// attribute: DallemexConfiguration/Conversions/@WorkDirectory
				identifier = "@WorkDirectory";
				// A missing WorkDirectory attribute yields null here, so reading Value throws and
				// the catch reports the error as @WorkDirectory.
				xmlAttribute = ConfigurationXmlDocument.SelectSingleNode("/DallemexConfiguration/Conversions/@WorkDirectory");				
				workFolder = xmlAttribute.Value;

				// attribute: DallemexConfiguration/Conversions/@TypesDefaultDirectory
				identifier = "@TypesDefaultDirectory";
				xmlAttribute = ConfigurationXmlDocument.SelectSingleNode("/DallemexConfiguration/Conversions/@TypesDefaultDirectory");				
				if (xmlAttribute != null) 
				{
					typesDefaultDirectory = xmlAttribute.Value;
				} 
				else 
				{
					// Without the attribute, falls back to the folder of the assembly whose code
					// called this constructor, taken from that assembly's Location.
					typesDefaultDirectory = Path.GetDirectoryName(
								System.Reflection.Assembly.GetCallingAssembly().Location
									);
				}
				

				
				// Optional attributes

				//_DefaultEventLogName: DallemexConfiguration/Conversions/@DefaultEventLogName
				identifier = "@DefaultEventLogName";
				xmlAttribute = ConfigurationXmlDocument.SelectSingleNode("/DallemexConfiguration/Conversions/@DefaultEventLogName");				
				if( xmlAttribute != null )
				{
					_DefaultEventLogName = xmlAttribute.Value;
				}		
				
				//_DefaultEventLogLevel: DallemexConfiguration/Conversions/@DefaultEventLogLevel
				identifier = "@DefaultEventLogLevel";
				xmlAttribute = ConfigurationXmlDocument.SelectSingleNode("/DallemexConfiguration/Conversions/@DefaultEventLogLevel");				
				if( xmlAttribute != null )
				{
					// A non-integer value throws here and is reported as @DefaultEventLogLevel.
					_DefaultEventLogLevel = Int32.Parse(xmlAttribute.Value);
				}		
			}
			catch 
			{
				// The reported path is always the section path, whichever attribute failed.
				string path = "/DallemexConfiguration/Conversions";
				throw new ArgumentException( string.Format("Invalid or missing configuration settings for {0}: {1}{2}'{3}'.",scope,identifier,System.Environment.NewLine,path), path );
			}

			//
			// node: DallemexConfiguration/Conversions/ConversionService
			//
			xmlNode = ConfigurationXmlDocument.SelectSingleNode("/DallemexConfiguration/Conversions/ConversionService");
			// Built outside the try, so errors raised by this constructor and the collection's
			// propagate as they are, not as the section's ArgumentException.
			conversionService = new HNConversionService(xmlNode);

			//
			// node: DallemexConfiguration/Conversions
			//
			xmlNode = ConfigurationXmlDocument.SelectSingleNode("/DallemexConfiguration/Conversions");
			// The collection receives the same Conversions node that is stored in ConfigNode.
			conversions = new CfgConversionCollection(xmlNode);
			
		}
	}
}
