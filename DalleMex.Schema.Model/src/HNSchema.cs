using System;
using System.Xml;
using System.Collections;
using System.Text;

namespace DalleMex.Schema.Model 
{
	/// <summary>
	/// Contains schema information.
	/// </summary>
	public class HNSchema
	{
		public const String SerializedSchemaFileName = "hnSchema.xml";

		// VALDENIA log publication specific
		/// <summary>
		/// Schemadescription node.
		/// </summary>
		public HNSchemaDescription SchemaDescription;
		
		/// <summary>
		/// Publicationheader node.
		/// </summary>
		public HNPublicationHeader PublicationHeader;

		/// <summary>
		/// Frontmatter node.
		/// </summary>
		public HNFrontMatter FrontMatter;

		/// <summary>
		/// ArrayList of BreakLevelType.
		/// </summary>
		public ArrayList TableOfContents;
		
		/// <summary>
		/// Imagemanagement node.
		/// </summary>
		public HNImageManagement ImageManagement;

		/// <summary>
		/// ArrayList of GlossaryTerm.
		/// </summary>
		public ArrayList GlossaryDefinitions;

		/// <summary>
		/// ArrayList containing HNContentClassification.
		/// </summary>
		public ArrayList ContentClassifications;

		/// <summary>
		/// Arraylist of VALDENIA hyperlink detections
		/// </summary>
		public ArrayList HyperlinkDetections;
		/// <summary>
		/// Arraylist of mata data default
		/// </summary>
		public ArrayList MetaDataDefaults;
		/// <summary>
		/// Arraylist of mate data mappings
		/// </summary>
		public ArrayList MetaDataMappings;
		/// <summary>
		/// Arraylist of meta data filter instructions
		/// </summary>
		public ArrayList MetaDataFilterings;
		/// <summary>
		/// Pdfcreation node.
		/// </summary>
		public HNPdfCreation PdfCreation;
		/// <summary>
		///	XSLT node.
		/// </summary>
		public HNXslt Xslt;

		/// <summary>
		/// Editor specific.
		/// </summary>
		public HNHyperlinkDetection hnHyperlinkDetection;
		/// <summary>
		/// VALDENIA metadatadefault.
		/// </summary>
		public HNMetaDataDefault hnMetaDataDefault;
		/// <summary>
		/// Hn metadatamapping
		/// </summary>
		public HNMetaDataMapping hnMetaDataMapping;
		/// <summary>
		/// VALDENIA metadatafiltering.
		/// </summary>
		public HNMetaDataFiltering hnMetaDataFiltering;
		/// <summary>
		/// VALDENIA glossary term.
		/// </summary>
		public HNGlossaryTerm hnGlossaryTerm;		
		/// <summary>
		/// VALDENIA breakerlevel.
		/// </summary>
		public HNBreakerLevel hnBreakerLevel;

		/// <summary>
		/// VALDENIA xslt.
		/// </summary>
		public HNXslt hnXslt;

		// contentclassifications tab

		/// <summary>
		/// VALDENIA contentclassification.
		/// </summary>
		public HNContentClassification hnContentClassification;

		/// <summary>
		/// Previously opened filename.
		/// </summary>
		public string previousFile;

		/// <summary>
		/// Current opened filename.
		/// </summary>
		public string openFile;

		/// <summary>
		/// Editor state only; it is never written to or read from the XML.
		/// </summary>
		private bool dirtyFlag;
		private int selectedIndex;
		private string identifyingMatcher;

		/// <summary>
		/// Public constructor.
		/// </summary>
		public HNSchema()
		{
			//Editor specific
			this.hnHyperlinkDetection = new HNHyperlinkDetection();
			// These single objects serve the editor and are kept across ClearSettings, which only
			// resets the saved sections.
			this.hnMetaDataDefault = new HNMetaDataDefault();
			this.hnMetaDataMapping = new HNMetaDataMapping();
			this.hnMetaDataFiltering = new HNMetaDataFiltering();
			this.hnGlossaryTerm = new HNGlossaryTerm();
			this.hnBreakerLevel = new HNBreakerLevel();
			this.hnXslt = new HNXslt();
			this.hnContentClassification = new HNContentClassification();

			// VALDENIA log publication specific
			this.SchemaDescription = new HNSchemaDescription();
			this.PublicationHeader = new HNPublicationHeader();
			// Every list starts empty and never null, so ToXmlString can loop over it without a
			// check.
			this.TableOfContents = new ArrayList();
			this.FrontMatter = new HNFrontMatter();
			this.ImageManagement = new HNImageManagement();
			this.GlossaryDefinitions = new ArrayList();
			this.ContentClassifications = new ArrayList();
			this.HyperlinkDetections = new ArrayList();
			this.MetaDataDefaults = new ArrayList();
			this.MetaDataMappings = new ArrayList();
			this.MetaDataFilterings = new ArrayList();
			this.PdfCreation = new HNPdfCreation();
			this.Xslt = new HNXslt();
		}

		/// <summary>
		/// Get/Set the DirtyFlag.
		/// </summary>
		public bool DirtyFlag
		{
			get
			{
				return this.dirtyFlag;
			}
			set
			{
				this.dirtyFlag = value;
			}
		}

		/// <summary>
		/// Get/Set the SelectedIndex.
		/// </summary>
		public int SelectedIndex
		{
			get
			{
				return this.selectedIndex;
			}
			set
			{
				this.selectedIndex = value;
			}
		}

		/// <summary>
		/// Get/Set the IdentifyingMatcher.
		/// </summary>
		public string IdentifyingMatcher
		{
			get
			{
				return this.identifyingMatcher;
			}
			set
			{
				this.identifyingMatcher = value;
			}
		}

		/// <summary>
		/// Get the Xml string representation of this object.
		/// </summary>
		/// <returns>Xml string representation.</returns>
		public string ToXmlString()
		{
			// The sections are written in a fixed order and nesting that must match the paths
			// LoadFromXml selects, or saved settings will not load back.
			StringBuilder indentedXml = new StringBuilder("<?xml version = '1.0'?>" + System.Environment.NewLine);

			indentedXml.Append("<HNS>").Append(System.Environment.NewLine);

			indentedXml.Append(this.SchemaDescription.ToXmlString(" "));
			indentedXml.Append(" <structuralmanipulation>").Append(System.Environment.NewLine);
			indentedXml.Append(this.PublicationHeader.ToXmlString("  "));
			indentedXml.Append("  <tableofcontents>").Append(System.Environment.NewLine);
			// Front matter is written before the break levels inside tableofcontents.
			indentedXml.Append(this.FrontMatter.ToXmlString("   "));
			foreach (HNBreakerLevel hnBreakerLevel in this.TableOfContents)
			{
				indentedXml.Append(hnBreakerLevel.ToXmlString("   "));
			}
			indentedXml.Append("  </tableofcontents>").Append(System.Environment.NewLine);
			indentedXml.Append(" </structuralmanipulation>").Append(System.Environment.NewLine);

			indentedXml.Append(" <topicmanipulation>").Append(System.Environment.NewLine);
			
			indentedXml.Append(this.ImageManagement.ToXmlString("  "));
			
			// Glossary terms are written straight under topicmanipulation, with no wrapper
			// element.
			foreach (HNGlossaryTerm hnGlossaryTerm in this.GlossaryDefinitions)
			{
				indentedXml.Append(hnGlossaryTerm.ToXmlString("  "));
			}
			
			indentedXml.Append("  <contentclassifications>").Append(System.Environment.NewLine);
			// Each list item is cast to the named type, so an item of another type throws an
			// InvalidCastException here.
			foreach (HNContentClassification hnContentClassification in this.ContentClassifications)
			{
				indentedXml.Append(hnContentClassification.ToXmlString("   "));
			}
			indentedXml.Append("  </contentclassifications>").Append(System.Environment.NewLine);
			foreach (HNHyperlinkDetection hnHyperlinkDetection in this.HyperlinkDetections)
			{
				indentedXml.Append(hnHyperlinkDetection.ToXmlString("  "));
			}
			
			indentedXml.Append(" </topicmanipulation>").Append(System.Environment.NewLine);
			indentedXml.Append(" <metadatamanagement>").Append(System.Environment.NewLine);
			foreach (HNMetaDataDefault hnMetaDataDefault in this.MetaDataDefaults)
			{
				indentedXml.Append(hnMetaDataDefault.ToXmlString("  "));
			}
			foreach (HNMetaDataMapping hnMetaDataMapping in this.MetaDataMappings)
			{
				indentedXml.Append(hnMetaDataMapping.ToXmlString("  "));
			}
			foreach (HNMetaDataFiltering hnMetaDataFiltering in this.MetaDataFilterings)
			{
				indentedXml.Append(hnMetaDataFiltering.ToXmlString("  "));
			}
			indentedXml.Append(" </metadatamanagement>").Append(System.Environment.NewLine);

			indentedXml.Append(" <publicationmanipulation>").Append(System.Environment.NewLine);
			indentedXml.Append(this.PdfCreation.ToXmlString("  "));
			indentedXml.Append(this.Xslt.ToXmlString("  "));
			indentedXml.Append(" </publicationmanipulation>").Append(System.Environment.NewLine);

			indentedXml.Append("</HNS>").Append(System.Environment.NewLine);

			return indentedXml.ToString();
		}

		/// <summary>
		/// Load the HNSchema object from the given Xml content.
		/// </summary>
		/// <param name="content">Xml content to be parsed.</param>
		/// <returns>HNSchema object.</returns>
		public static HNSchema LoadFromXml(string content)
		{
			// Sections not found in the content keep the defaults set by the constructor.
			HNSchema hnSchema = new HNSchema();

			XmlDocument xmlDoc = new XmlDocument();
			// With no resolver, external entities and DTDs are not fetched while parsing.
			xmlDoc.XmlResolver = null;
			// This runs outside the try, so content that is not well-formed XML throws to the
			// caller.
			xmlDoc.LoadXml(content);

			// Any error while reading sections is swallowed; sections read before it are kept and
			// the rest stay at their defaults.
			try
			{
				hnSchema.SchemaDescription = HNSchemaDescription.LoadFromXml(xmlDoc.SelectSingleNode("/*/description"));
				hnSchema.PublicationHeader = HNPublicationHeader.LoadFromXml(xmlDoc.SelectSingleNode("/*/structuralmanipulation/publicationheader"));
				hnSchema.FrontMatter = HNFrontMatter.LoadFromXml(xmlDoc.SelectSingleNode("/*/structuralmanipulation/tableofcontents/frontmatter"));
				
				// Break levels are added in document order, which ToXmlString keeps when saving.
				XmlNodeList xmlNodeList = xmlDoc.SelectNodes("/*/structuralmanipulation/tableofcontents/breaklevel");
				foreach (XmlNode xmlNode in xmlNodeList)
				{
					hnSchema.TableOfContents.Add(HNBreakerLevel.LoadFromXml(xmlNode));
				}

				hnSchema.ImageManagement = HNImageManagement.LoadFromXml(xmlDoc.SelectSingleNode("/*/topicmanipulation/imagemanagement"));
				
				xmlNodeList = xmlDoc.SelectNodes("/*/topicmanipulation/glossarydefinition");
				foreach (XmlNode xmlNode in xmlNodeList)
				{
					hnSchema.GlossaryDefinitions.Add(HNGlossaryTerm.LoadFromXml(xmlNode));
				}
				
				xmlNodeList = xmlDoc.SelectNodes("/*/topicmanipulation/contentclassifications/classification");
				foreach (XmlNode xmlNode in xmlNodeList)
				{
					hnSchema.ContentClassifications.Add(HNContentClassification.LoadFromXml(xmlNode));
				}

				xmlNodeList = xmlDoc.SelectNodes("/*/topicmanipulation/hyperlink");
				foreach (XmlNode xmlNode in xmlNodeList)
				{
					hnSchema.HyperlinkDetections.Add(HNHyperlinkDetection.LoadFromXml(xmlNode));
				}

				//metadata default
				xmlNodeList = xmlDoc.SelectNodes("/*/metadatamanagement/metadatadefault");
				foreach (XmlNode xmlNode in xmlNodeList)
				{
					hnSchema.MetaDataDefaults.Add(HNMetaDataDefault.LoadFromXml(xmlNode));
				}

				//metadata mapping
				xmlNodeList = xmlDoc.SelectNodes("/*/metadatamanagement/metadatamapping");
				foreach (XmlNode xmlNode in xmlNodeList)
				{
					hnSchema.MetaDataMappings.Add(HNMetaDataMapping.LoadFromXml(xmlNode));
				}

				//metadata filter
				xmlNodeList = xmlDoc.SelectNodes("/*/metadatamanagement/metadatafiltering");
				foreach (XmlNode xmlNode in xmlNodeList)
				{
					hnSchema.MetaDataFilterings.Add(HNMetaDataFiltering.LoadFromXml(xmlNode));
				}

				hnSchema.PdfCreation = HNPdfCreation.LoadFromXml(xmlDoc.SelectSingleNode("/*/publicationmanipulation/pdfcreation"));
				hnSchema.Xslt = HNXslt.LoadFromXml(xmlDoc.SelectSingleNode("/*/publicationmanipulation/xslt"));
			}
			catch(Exception)
			{
			}
			
			return hnSchema;
		}
		
		/// <summary>
		/// Clear all settings by creating new objects.
		/// </summary>
		public void ClearSettings()
		{
			// VALDENIA log publication specific
			this.SchemaDescription = new HNSchemaDescription();
			this.PublicationHeader = new HNPublicationHeader();
			this.FrontMatter = new HNFrontMatter();
			// The lists are cleared in place, so any outside reference to them sees the empty
			// list.
			this.TableOfContents.Clear();
			this.ImageManagement = new HNImageManagement();
			this.GlossaryDefinitions.Clear();
			this.ContentClassifications.Clear();
			this.HyperlinkDetections.Clear();
			this.MetaDataDefaults.Clear();
			this.MetaDataMappings.Clear();
			this.MetaDataFilterings.Clear();
			this.PdfCreation = new HNPdfCreation();
			this.Xslt = new HNXslt();
		}

		/// <summary>
		/// Encode the attributeValue string to ensure no wrong XML formatted attributeValue.
		/// </summary>
		/// <param name="attributeValue">String to encode.</param>
		/// <returns>Encoded string.</returns>
		public static string EncodeAttributeValue(string attributeValue)
		{
			// Null becomes an empty string, so a null field is saved as an empty attribute.
			if (attributeValue == null)
				return "";

			// The result is placed inside double quoted attributes, so quotes must not stay raw.
			return attributeValue.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;").Replace("'", "&apos;").Replace("\"", "&quot;");
		}

		/// <summary>
		/// Decode the attribute's value to ensure no wrong XML formatted attribute's value.
		/// </summary>
		/// <param name="attribute">Attribute to decode.</param>
		/// <returns>Decoded string.</returns>
		public static string DecodeAttributeValue(XmlAttribute attribute)
		{
			// A missing attribute reads as an empty string, so loaded fields are never null.
			if (attribute == null)
				return "";

			// Value is already unescaped by the XML parser; these replaces act on any entity text
			// left after that.
			return attribute.Value.Replace("&lt;", "<").Replace("&gt;", ">").Replace("&amp;", "&").Replace("&apos;", "'").Replace("&quot;", "\"");
		}
	}
}
