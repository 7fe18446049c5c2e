using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Collections;
using System.Configuration;
using HNConfiguration.Model;

namespace HNConfiguration.Model
{
	/// <summary>
	/// Root element of a Dallemex configuration file.
	/// </summary>
	public class HNConfigAdmin : HNElement
	{
		#region constants

		/// <summary>
		/// List of service names, which use HNC configuration files.
		/// </summary>
		public static string InstalledServiceNames = "";
		/// <summary>
		/// Semicolon-separated list of service names; HNDmsServer matches its own single name
		/// against InstalledServiceNames with a substring search, so names must stay unique as
		/// substrings.
		/// </summary>
		public const string ResponsibleServiceNames = "HN FSC;HN_ERService;HN_FSMService;HN_KTInputService;RendaLor;HN_KTPublishService;HN_BLService";

		/// <summary>
		/// Element name.
		/// </summary>
		public const string ElementName = "DallemexConfiguration";

		/// <summary>
		/// Element path.
		/// </summary>
		public const string ElementPath = "/DallemexConfiguration";

		/// <summary>
		/// Prefix for disabled element names due to lack of a 'disable' attribute.
		/// </summary>
		internal const string DisabledPrefix = "Disabled_";
		#endregion // constants

		#region Read only properties

		/// <summary>
		/// Gets the TagName (underlying XML tag name for the element).
		/// </summary>
		public override string TagName
		{
			get { return ElementName; }
		}

		/// <summary>
		/// Gets the unique element path to this element.
		/// </summary>
		public override string XPath
		{
			get { return ElementPath; }
		}
		#endregion // Read only properties

		#region Additional read only properties

		/// <summary>
		/// Gets a value indicating whether the element is modified since the last save.
		/// </summary>
		public bool IsModified
		{
			get { return HashChanged(); }
		}

		#endregion // Additional read only properties

		#region Construction

		string configurationFileName = "";
		/// <summary>
		/// Static, so BeginUnsafe and EndUnsafe on any instance affect every configuration object
		/// in the process.
		/// </summary>
		internal static bool IsUnsafe = false;

		/// <summary>
		/// Constructor used when opening a configuration file.
		/// </summary>
		public HNConfigAdmin()
		{
			string message = "";
			FileStream fs = null;

			try
			{
				// get app setting HNConfigurationFile
				message = "Missing AppSetting 'HNConfigurationFile'.";
				// If the app setting is absent this yields null and the file calls below throw,
				// which is then reported with the "Missing AppSetting" message still current only
				// if the failure happens before the next message assignment.
				configurationFileName = ConfigurationManager.AppSettings["HNConfigurationFile"];

				// load or create XML document
				message = string.Format("Couldn't access configuration file '{0}'.", configurationFileName);
				XmlDocument xmlDoc = new XmlDocument();
				// No resolver, so loading never fetches external DTDs or entities referenced by
				// the file.
				xmlDoc.XmlResolver = null;
				if (File.Exists(configurationFileName))
				{
					// FileShare.ReadWrite lets the running services keep the file open while it is
					// read here.
					fs = new FileStream(configurationFileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);

					message = string.Format("Couldn't load configuration file '{0}'.", configurationFileName);
					xmlDoc.Load(fs);
				}
				else
				{
					StringBuilder sb = new StringBuilder();
					StringWriter sw = new StringWriter(sb);
					XmlTextWriter xtw = new XmlTextWriter(sw);
					xtw.WriteStartDocument();
					xtw.WriteStartElement(ElementName);
					// Add namespace to allow XPath queries
					xtw.WriteAttributeString("xmlns", "hn", null, "http://www.dallemex.example/dallemex");
					xtw.WriteEndElement();
					xmlDoc.LoadXml(sb.ToString());
				}

				// preserve top-level element
				message = string.Format("Couldn't find required node '{0}'.", ElementPath);
				// An existing file whose root is not DallemexConfiguration is rejected rather than
				// silently replaced.
				XmlNode rootNode = xmlDoc.SelectSingleNode(ElementPath);
				if (rootNode == null) throw new HNConfigurationException(message);

				XmlNodeList configNodes = rootNode.ChildNodes;
				// Every child is kept, including comments and unrecognised nodes, so saving writes
				// back content this model does not understand; disabled sections are recognised by
				// their "Disabled_" prefixed names.
				for (int i = 0, c = configNodes.Count; i < c; ++i)
				{
					string configNodeName = configNodes[i].LocalName;
					switch (configNodeName)
					{
						case HNComment.UntrimmedName: AddChild(new HNComment(configNodes[i])); break;
						case HNDmsServer.ElementName: AddChild(new HNDmsServer(configNodes[i])); break;
						case HNDmsServer.DisabledPrefix + HNDmsServer.ElementName: AddChild(new HNDmsServer(configNodes[i])); break;
						case HNTransmission.ElementName: AddChild(new HNTransmission(configNodes[i])); break;
						case HNTransmission.DisabledPrefix + HNTransmission.ElementName: AddChild(new HNTransmission(configNodes[i])); break;
						case HNPublishingServer.ElementName: AddChild(new HNPublishingServer(configNodes[i])); break;
						case HNPublishingServer.DisabledPrefix + HNPublishingServer.ElementName: AddChild(new HNPublishingServer(configNodes[i])); break;
						case HNConversions.ElementName: AddChild(new HNConversions(configNodes[i])); break;
						case HNConversions.DisabledPrefix + HNConversions.ElementName: AddChild(new HNConversions(configNodes[i])); break;
						default: AddChild(new HNUnknownNode(configNodes[i])); break;
					}
				}

				// Parsing is finished only after all children are added.
				FinishParsing();
			}
			catch (HNConfigurationException hnce) { throw hnce; }
			catch (Exception e)
			{
				// The message reflects the last step reached, so it tells which stage failed.
				throw new HNConfigurationException(message, e);
			}
			finally
			{
				if (fs != null) fs.Close();
			}
		}
		
		/// <summary>
        /// Not implemented.
		/// </summary>
		public override HNNode Clone(bool deep)
		{
            return null;
		}

        /// <summary>
        /// Call this method before changing child elements.
        /// </summary>
        public void BeginUnsafe()
        {
            IsUnsafe = true;
        }

        /// <summary>
        /// Call this method after changing child elements.
        /// </summary>
        public void EndUnsafe()
        {
            IsUnsafe = false;
        }
		#endregion // Construction

		#region Soap accessor methods

		public void Save()
		{
			string message = "";
			FileStream fs = null;

			try
			{
				// create file
				message = string.Format("Couldn't access configuration file '{0}'.", configurationFileName);
				// FileMode.Create truncates an existing file; a failure while writing can leave it
				// partly written.
				fs = new FileStream(configurationFileName, FileMode.Create, FileAccess.Write, FileShare.Read);

				// Save the document to a file and auto-indent the output.
				message = string.Format("Couldn't save configuration file '{0}'.", configurationFileName);
				XmlTextWriter xtw = new XmlTextWriter(fs, Encoding.UTF8);
				xtw.Formatting = Formatting.Indented;
				xtw.Indentation = 1;
				xtw.IndentChar = ' ';

				xtw.WriteStartDocument();
				Write(xtw);
				// Closing the writer also closes the underlying stream.
				xtw.Close();
				// avoid double close in finally block
				fs = null;
			}
			catch (Exception e)
			{
				throw new HNConfigurationException(message, e);
			}
			finally
			{
				if (fs != null) fs.Close();
			}
		}
		#endregion // Soap accessor methods
		
		#region Helper methods

		/// <summary>
		/// Writes to the given path only; the path used by Save stays the one read from the app
		/// settings.
		/// </summary>
		public void SaveAs(string configurationFileName)
		{
			string message = "";
			FileStream fs = null;

			try
			{
				// create file
				message = string.Format("Couldn't access configuration file '{0}'.", configurationFileName);
				fs = new FileStream(configurationFileName, FileMode.Create, FileAccess.Write, FileShare.Read);

				// Save the document to a file and auto-indent the output.
				message = string.Format("Couldn't save configuration file '{0}'.", configurationFileName);
				XmlTextWriter xtw = new XmlTextWriter(fs, System.Text.Encoding.UTF8);
				xtw.Formatting = Formatting.Indented;
				xtw.Indentation = 1;
				xtw.IndentChar = ' ';

				xtw.WriteStartDocument();
				Write(xtw);
				xtw.Close();
				// avoid double close in finally block
				fs = null;
			}
			catch (Exception e)
			{
				throw new HNConfigurationException(message, e);
			}
			finally
			{
				if (fs != null) fs.Close();
			}
		}

        public HNNode GetNode(string nodeId)
        {
            return SearchNode(nodeId);
        }

		#region HNDmsServer methods

		/// <summary>
		/// Gets an array of '/DallemexConfiguration/DmsServer' elements.
		/// </summary>
		public HNDmsServer[] AllDmsServerElements
		{
			get
			{
				ArrayList al = new ArrayList();
				for (int i = 0, count = children.Count; i < count; ++i)
				{
					// Includes disabled elements; use the GetActive method for the enabled one.
					if (children[i] is HNDmsServer)
					{
						al.Add(children[i]);
					}
				}
				return (HNDmsServer[])al.ToArray(typeof(HNDmsServer));
			}
		}

		/// <summary>
		/// Gets an active '/DallemexConfiguration/DmsServer' element if any, otherwise null.
		/// </summary>
		public HNDmsServer GetActiveDmsServerElement()
		{
			// Returns the first enabled element in document order when several are enabled.
			for (int i = 0, count = children.Count; i < count; ++i)
			{
				if (children[i] is HNDmsServer && children[i].IsEnabled) return (HNDmsServer)children[i];
			}

			return null;
		}

		/// <summary>
		/// Adds an '/DallemexConfiguration/DmsServer' element directly before the given index in the list of children.
		/// </summary>
		public void Insert(int index, HNDmsServer hnElement)
		{
			InsertChild(index, hnElement);
		}

		/// <summary>
		/// Adds an '/DallemexConfiguration/DmsServer' element to the end of the list of children.
		/// </summary>
		public void Add(HNDmsServer hnElement)
		{
			AddChild(hnElement);
		}

		/// <summary>
		/// Removes a '/DallemexConfiguration/DmsServer' element, preserving the order of the remaining elements.
		/// </summary>
		public void Remove(HNDmsServer hnElement)
		{
			RemoveChild(hnElement);
		}

		#endregion // HNDmsServer methods

		#region HNTransmission methods

		/// <summary>
		/// Gets an array of '/DallemexConfiguration/Transmission' elements.
		/// </summary>
		public HNTransmission[] AllTransmissionElements
		{
			get
			{
				ArrayList al = new ArrayList();
				for (int i = 0, count = children.Count; i < count; ++i)
				{
					if (children[i] is HNTransmission)
					{
						al.Add(children[i]);
					}
				}
				return (HNTransmission[])al.ToArray(typeof(HNTransmission));
			}
		}

		/// <summary>
		/// Gets an active '/DallemexConfiguration/Transmission' element if any, otherwise null.
		/// </summary>
		public HNTransmission GetActiveTransmissionElement()
		{
			for (int i = 0, count = children.Count; i < count; ++i)
			{
				if (children[i] is HNTransmission && children[i].IsEnabled) return (HNTransmission)children[i];
			}

			return null;
		}

		/// <summary>
		/// Adds an '/DallemexConfiguration/Transmission' element directly before the given index in the list of children.
		/// </summary>
		public void Insert(int index, HNTransmission hnElement)
		{
			InsertChild(index, hnElement);
		}

		/// <summary>
		/// Adds an '/DallemexConfiguration/Transmission' element to the end of the list of children.
		/// </summary>
		public void Add(HNTransmission hnElement)
		{
			AddChild(hnElement);
		}

		/// <summary>
		/// Removes a '/DallemexConfiguration/Transmission' element, preserving the order of the remaining elements.
		/// </summary>
		public void Remove(HNTransmission hnElement)
		{
			RemoveChild(hnElement);
		}

		#endregion // HNTransmission methods

		#region HNPublishingServer methods

		/// <summary>
		/// Gets an array of '/DallemexConfiguration/PublishingServer' elements.
		/// </summary>
		public HNPublishingServer[] AllPublishingServerElements
		{
			get
			{
				ArrayList al = new ArrayList();
				for (int i = 0, count = children.Count; i < count; ++i)
				{
					if (children[i] is HNPublishingServer)
					{
						al.Add(children[i]);
					}
				}
				return (HNPublishingServer[])al.ToArray(typeof(HNPublishingServer));
			}
		}

		/// <summary>
		/// Gets an active '/DallemexConfiguration/PublishingServer' element if any, otherwise null.
		/// </summary>
		public HNPublishingServer GetActivePublishingServerElement()
		{
			for (int i = 0, count = children.Count; i < count; ++i)
			{
				if (children[i] is HNPublishingServer && children[i].IsEnabled) return (HNPublishingServer)children[i];
			}

			return null;
		}

		/// <summary>
		/// Adds an '/DallemexConfiguration/PublishingServer' element directly before the given index in the list of children.
		/// </summary>
		public void Insert(int index, HNPublishingServer hnElement)
		{
			InsertChild(index, hnElement);
		}

		/// <summary>
		/// Adds an '/DallemexConfiguration/PublishingServer' element to the end of the list of children.
		/// </summary>
		public void Add(HNPublishingServer hnElement)
		{
			AddChild(hnElement);
		}

		/// <summary>
		/// Removes a '/DallemexConfiguration/PublishingServer' element, preserving the order of the remaining elements.
		/// </summary>
		public void Remove(HNPublishingServer hnElement)
		{
			RemoveChild(hnElement);
		}

		#endregion // HNPublishingServer methods

		#region HNConversions methods

		/// <summary>
		/// Gets an array of '/DallemexConfiguration/Conversions' elements.
		/// </summary>
		public HNConversions[] AllConversionsElements
		{
			get
			{
				ArrayList al = new ArrayList();
				for (int i = 0, count = children.Count; i < count; ++i)
				{
					if (children[i] is HNConversions)
					{
						al.Add(children[i]);
					}
				}
				return (HNConversions[])al.ToArray(typeof(HNConversions));
			}
		}

		/// <summary>
		/// Gets an active '/DallemexConfiguration/Conversions' element if any, otherwise null.
		/// </summary>
		public HNConversions GetActiveConversionsElement()
		{
			for (int i = 0, count = children.Count; i < count; ++i)
			{
				if (children[i] is HNConversions && children[i].IsEnabled) return (HNConversions)children[i];
			}

			return null;
		}

		/// <summary>
		/// Adds an '/DallemexConfiguration/Conversions' element directly before the given index in the list of children.
		/// </summary>
		public void Insert(int index, HNConversions hnElement)
		{
			InsertChild(index, hnElement);
		}

		/// <summary>
		/// Adds an '/DallemexConfiguration/Conversions' element to the end of the list of children.
		/// </summary>
		public void Add(HNConversions hnElement)
		{
			AddChild(hnElement);
		}

		/// <summary>
		/// Removes a '/DallemexConfiguration/Conversions' element, preserving the order of the remaining elements.
		/// </summary>
		public void Remove(HNConversions hnElement)
		{
			RemoveChild(hnElement);
		}

		#endregion // HNConversions methods
		#endregion // Helper methods

		#region Specialized methods

		#region Tree representation

		/// <summary>
		/// Gets a tree representation for debugging purposes.
		/// </summary>
		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			return sb.ToString();
		}

		#endregion // Tree representation

		#region Check

		/// <summary>
		/// Checks the current node without recursing.
		/// </summary>
		protected override void check()
		{
			// consistency check is unnecessary here
		}
		#endregion // Check
		#endregion // Specialized methods
	}
}
