/*
 * Holds a publication-processing schema as five sections: description, structural, topic, metadata
 * and publication manipulation. Each section is either a single settings object or an ArrayList of
 * entries. ToXmlString writes the whole schema as nested XML under an HNS root by appending each
 * part's own ToXmlString with a deeper indent. LoadFromXml reads the same element paths back with
 * XPath, so element names in both methods must stay in step. Attribute text passes through
 * EncodeAttributeValue on write and DecodeAttributeValue on read. HNPublicationHeader and
 * HNMatcher are small section types that follow the same ToXmlString(indent) pattern.
 */
using System;
using System.Xml;
using System.Text;
using System.Collections;

namespace DalleMex.Common.Schema
{
	public class HNSchema
	{
		public HNHyperlinkDetection hnHyperlinkDetection = new HNHyperlinkDetection();
		public HNMetaDataDefault hnMetaDataDefault = new HNMetaDataDefault();
		public HNMetaDataMapping hnMetaDataMapping = new HNMetaDataMapping();
		public HNMetaDataFiltering hnMetaDataFiltering = new HNMetaDataFiltering();
		public HNGlossaryTerm hnGlossaryTerm = new HNGlossaryTerm();
		public HNBreakerLevel hnBreakerLevel = new HNBreakerLevel();
		public HNXslt hnXslt = new HNXslt();
		public HNContentClassification hnContentClassification = new HNContentClassification();

		public const String SerializedSchemaFileName = "hnSchema.xml";

        public string previousFile;        
        public string openFile;

    
		public HNSchemaDescription SchemaDescription;
        public HNPublicationHeader PublicationHeader;
        public HNFrontMatter FrontMatter;
		/// <summary>
		/// Holds HNBreakerLevel entries; ToXmlString casts every element to that type, so an entry
		/// of any other type throws InvalidCastException there.
		/// </summary>
		public ArrayList TableOfContents;

		public HNImageManagement ImageManagement;
		/// <summary>
		/// GlossaryDefinitions, ContentClassifications and HyperlinkDetections hold HNGlossaryTerm,
		/// HNContentClassification and HNHyperlinkDetection entries respectively; both
		/// serialization methods rely on these types.
		/// </summary>
		public ArrayList GlossaryDefinitions;
        public ArrayList ContentClassifications;
        public ArrayList HyperlinkDetections;

		/// <summary>
		/// The three metadata lists hold HNMetaDataDefault, HNMetaDataMapping and
		/// HNMetaDataFiltering entries, and they are written in that order.
		/// </summary>
		public ArrayList MetaDataDefaults;
		public ArrayList MetaDataMappings;
		public ArrayList MetaDataFilterings;

		public HNPdfCreation PdfCreation;
		public HNXslt Xslt;

		/// <summary>
		/// These three values are stored state only: nothing in this class reads them for
		/// serialization, and ClearSettings leaves them unchanged.
		/// </summary>
		private bool dirtyFlag = false;
		private int selectedIndex;
		private string identifyingMatcher;

		/// <summary>
		/// Every section and list is created here, so ToXmlString and the Add calls in LoadFromXml
		/// never meet a null member on a fresh instance.
		/// </summary>
		public HNSchema()
        {
            SchemaDescription = new HNSchemaDescription();
            PublicationHeader = new HNPublicationHeader();
			TableOfContents = new ArrayList();
            FrontMatter = new HNFrontMatter();
			ImageManagement = new HNImageManagement();
			GlossaryDefinitions = new ArrayList();
            ContentClassifications = new ArrayList();
            HyperlinkDetections = new ArrayList();
            MetaDataDefaults = new ArrayList();
			MetaDataMappings = new ArrayList();
			MetaDataFilterings = new ArrayList();
			PdfCreation = new HNPdfCreation();
			Xslt = new HNXslt();
		}

		public bool DirtyFlag
		{
			get
			{
				return (dirtyFlag);
			}
			set
			{
				dirtyFlag = value;
			}
		}

		public int SelectedIndex
		{
			get
			{
				return (selectedIndex);
			}
			set
			{
				selectedIndex = value;
			}
		}

		public string IdentifyingMatcher
		{
			get
			{
				return (identifyingMatcher);
			}
			set
			{
				identifyingMatcher = value;
			}
		}

		/// <summary>
		/// Nesting depth is shown by one extra space of indent per level, and each child
		/// ToXmlString returns complete lines that end in their own newline.
		/// </summary>
		public String ToXmlString()
        {
            StringBuilder sb = new StringBuilder("<?xml version = '1.0'?>" + Environment.NewLine);
			sb.Append("<HNS>").Append(Environment.NewLine);

            sb.Append(SchemaDescription.ToXmlString(" "));

            sb.Append(" <structuralmanipulation>").Append(Environment.NewLine);
			sb.Append(PublicationHeader.ToXmlString("  "));

            sb.Append("  <tableofcontents>").Append(Environment.NewLine);
            // The front matter comes before the break levels inside tableofcontents, matching the
            // paths LoadFromXml reads.
            sb.Append(FrontMatter.ToXmlString("   "));
            foreach (HNBreakerLevel ba in TableOfContents)
            {
                sb.Append(ba.ToXmlString("   "));
            }
            sb.Append("  </tableofcontents>").Append(Environment.NewLine);

            sb.Append(" </structuralmanipulation>").Append(Environment.NewLine);
        
            sb.Append(" <topicmanipulation>").Append(Environment.NewLine);
            sb.Append(ImageManagement.ToXmlString("  "));
			// Glossary terms and hyperlinks are written directly under topicmanipulation, while
			// classifications get a contentclassifications wrapper; LoadFromXml uses the same
			// paths.
			foreach (HNGlossaryTerm gt in GlossaryDefinitions)
			{
				sb.Append(gt.ToXmlString("  "));
			}
            sb.Append("  <contentclassifications>").Append(Environment.NewLine);
            foreach (HNContentClassification cc in ContentClassifications)
            {
                sb.Append(cc.ToXmlString("   "));
            }
            sb.Append("  </contentclassifications>").Append(Environment.NewLine);
            foreach (HNHyperlinkDetection hld in HyperlinkDetections)
            {
                sb.Append(hld.ToXmlString("  "));
            }
            sb.Append(" </topicmanipulation>").Append(Environment.NewLine);

            sb.Append(" <metadatamanagement>").Append(Environment.NewLine);
            foreach (HNMetaDataDefault mdd in MetaDataDefaults)
            {
                sb.Append(mdd.ToXmlString("  "));
            }
            foreach (HNMetaDataMapping mdm in MetaDataMappings)
            {
                sb.Append(mdm.ToXmlString("  "));
            }
            foreach (HNMetaDataFiltering mdm in MetaDataFilterings)
            {
                sb.Append(mdm.ToXmlString("  "));
            }
            sb.Append(" </metadatamanagement>").Append(Environment.NewLine);
			
			sb.Append(" <publicationmanipulation>").Append(Environment.NewLine);
			sb.Append(PdfCreation.ToXmlString("  "));
			sb.Append(Xslt.ToXmlString("  "));            
			sb.Append(" </publicationmanipulation>").Append(Environment.NewLine);
        
            sb.Append("</HNS>").Append(Environment.NewLine);
			return (sb.ToString());
		}

		public static HNSchema LoadFromXml(string content)
        {
            HNSchema hns = new HNSchema();
			XmlDocument xDoc = new XmlDocument();
			// With no resolver, external DTDs and entities referenced by the content are not
			// fetched.
			xDoc.XmlResolver = null;
			// LoadXml sits outside the try block, so malformed XML throws to the caller instead of
			// returning a schema.
			xDoc.LoadXml(content);
            try
            {
                // SelectSingleNode returns null when the element is absent;
                // HNPublicationHeader.LoadFromXml turns a null node into an empty header.
                hns.SchemaDescription = HNSchemaDescription.LoadFromXml(xDoc.SelectSingleNode("/*/description"));
                hns.PublicationHeader = HNPublicationHeader.LoadFromXml(xDoc.SelectSingleNode("/*/structuralmanipulation/publicationheader"));
                hns.FrontMatter = HNFrontMatter.LoadFromXml(xDoc.SelectSingleNode("/*/structuralmanipulation/tableofcontents/frontmatter"));
                XmlNodeList breakLevels = xDoc.SelectNodes("/*/structuralmanipulation/tableofcontents/breaklevel");
                foreach (XmlNode node in breakLevels)
                {
                    hns.TableOfContents.Add(HNBreakerLevel.LoadFromXml(node));
                }
                hns.ImageManagement = HNImageManagement.LoadFromXml(xDoc.SelectSingleNode("/*/topicmanipulation/imagemanagement"));
                XmlNodeList glossaryDefinitions = xDoc.SelectNodes("/*/topicmanipulation/glossarydefinition");
                foreach (XmlNode node in glossaryDefinitions)
                {
                    hns.GlossaryDefinitions.Add(HNGlossaryTerm.LoadFromXml(node));
                }
                XmlNodeList contentClassifications = xDoc.SelectNodes("/*/topicmanipulation/contentclassifications/classification");
                foreach (XmlNode node in contentClassifications)
                {
                    hns.ContentClassifications.Add(HNContentClassification.LoadFromXml(node));
                }
                XmlNodeList hyperlinkDetections = xDoc.SelectNodes("/*/topicmanipulation/hyperlink");
                foreach (XmlNode node in hyperlinkDetections)
                {
                    hns.HyperlinkDetections.Add(HNHyperlinkDetection.LoadFromXml(node));
                }

                XmlNodeList metaDataDefaults = xDoc.SelectNodes("/*/metadatamanagement/metadatadefault");
                foreach (XmlNode node in metaDataDefaults)
                {
                    hns.MetaDataDefaults.Add(HNMetaDataDefault.LoadFromXml(node));
                }

                XmlNodeList metaDataMappings = xDoc.SelectNodes("/*/metadatamanagement/metadatamapping");
                foreach (XmlNode node in metaDataMappings)
                {
                    hns.MetaDataMappings.Add(HNMetaDataMapping.LoadFromXml(node));
                }

                XmlNodeList metaDataFilterings = xDoc.SelectNodes("/*/metadatamanagement/metadatafiltering");
                foreach (XmlNode node in metaDataFilterings)
                {
                    hns.MetaDataFilterings.Add(HNMetaDataFiltering.LoadFromXml(node));
                }

                hns.PdfCreation = HNPdfCreation.LoadFromXml(xDoc.SelectSingleNode("/*/publicationmanipulation/pdfcreation"));
                hns.Xslt = HNXslt.LoadFromXml(xDoc.SelectSingleNode("/*/publicationmanipulation/xslt"));
            }
            catch (Exception ex)
            {
                // The message is discarded and the partly filled hns is returned: sections loaded
                // before the failure keep their values, and later ones keep their constructor
                // defaults.
                ex.Message.ToString();
            }
			return (hns);
		}


        /// <summary>
        /// Single sections are replaced with new objects, but the lists are cleared in place, so
        /// any reference held elsewhere to one of these ArrayLists now sees it empty.
        /// </summary>
        public void ClearSettings()
        {
            SchemaDescription = new HNSchemaDescription();
            PublicationHeader = new HNPublicationHeader();  
            FrontMatter =  new HNFrontMatter();
            TableOfContents.Clear();
            ImageManagement = new HNImageManagement();
            GlossaryDefinitions.Clear();
            ContentClassifications.Clear();
            HyperlinkDetections.Clear();
            MetaDataDefaults.Clear();
            MetaDataMappings.Clear();
            MetaDataFilterings.Clear();
            PdfCreation =  new HNPdfCreation();
            Xslt = new HNXslt();
        
        }

        /// <summary>
        /// The ampersand is replaced first so the ampersands added by later replacements are not
        /// escaped again; for example, a&lt;b &amp; "c" becomes a&amp;lt;b &amp;amp;
        /// &amp;quot;c&amp;quot;. Null gives an empty string.
        /// </summary>
        public static string EncodeAttributeValue(string attributeValue)
        {
            if (attributeValue != null)
            {
                return attributeValue.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;").Replace("'", "&apos;").Replace("\"", "&quot;");
            }
            return ("");
        }

        /// <summary>
        /// Replaces entity text still present in the parsed attribute value. A missing attribute,
        /// which the indexer reports as null, gives an empty string.
        /// </summary>
        public static string DecodeAttributeValue(XmlAttribute attribute)
        {
            if (attribute != null)
            {
                return attribute.Value.Replace("&lt;", "<").Replace("&gt;", ">").Replace("&amp;", "&").Replace("&apos;", "'").Replace("&quot;", "\"");
            }
            return ("");
        }

    }

    /// <summary>
    /// The section holds only the document title, which ToString also returns.
    /// </summary>
    public class HNPublicationHeader
    {
        public String AboutDocumentTitle = "";

        public HNPublicationHeader()
        {
        }

        public override string ToString()
        {
            return AboutDocumentTitle;
        }

        public string ToXmlString(String indent)
        {
            // The title is escaped so that a quote inside it cannot end the attribute early.
            return indent + "<publicationheader title=\"" + HNSchema.EncodeAttributeValue(AboutDocumentTitle) + "\" />" + Environment.NewLine;
        }


        /// <summary>
        /// A missing publicationheader element yields a header whose title is empty.
        /// </summary>
        public static HNPublicationHeader LoadFromXml(XmlNode node)
        {
            if (node == null)
            {
                return (new HNPublicationHeader());
            }
            HNPublicationHeader pHeader = new HNPublicationHeader();
            pHeader.AboutDocumentTitle = HNSchema.DecodeAttributeValue(node.Attributes["title"]);
            return (pHeader);
        }
    }

	/// <summary>
	/// MatcherType is only returned by ToString; the base ToXmlString does not write it.
	/// </summary>
	public class HNMatcher
	{
		public String MatcherType;
		
		public HNMatcher()
		{
			
		}

		public override String ToString()
		{
			return MatcherType;
		}

        /// <summary>
        /// The base version always writes type none and appends no newline, unlike the other
        /// ToXmlString methods here; it is virtual so derived matchers can write their own element.
        /// </summary>
        public virtual String ToXmlString(String indent)
        {
            return indent + "<matcher type=\"none\" />";
        }
	}

}
