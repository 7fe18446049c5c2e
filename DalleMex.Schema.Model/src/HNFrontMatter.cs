using System;
using System.Xml;

namespace DalleMex.Schema.Model
{
	/// <summary>
	/// This class defines the schema type for setting the optional 
	/// front matter topic name in a publication.
	/// </summary>
	public class HNFrontMatter 
	{
		public string FrontMatterTopicTitle = "";


        public HNFrontMatter()
		{
        }


		/// <summary>
		/// This ToString() method is only used to display the object 
		/// and should not be used for XML serialization.
		/// </summary>
		/// <returns></returns>
		public override string ToString()
		{
            return FrontMatterTopicTitle;
		}
		/// <summary>
		/// Create XML from the class.
		/// </summary>
		/// <returns></returns>
		public string ToXmlString(string indent)
		{
            // The title is always written, even when empty.
            return indent + "<frontmatter frontmattertopictitle=\"" 
                + HNSchema.EncodeAttributeValue(FrontMatterTopicTitle) + "\" />" 
                + Environment.NewLine;
		}

		/// <summary>
		/// Create class from XML data.
		/// </summary>
		/// <param name="node"></param>
		/// <returns></returns>
		public static HNFrontMatter LoadFromXml(XmlNode node)
		{
            // Unlike the other loaders, there is no null check. A null node throws here.
            HNFrontMatter hnFrontMatter = new HNFrontMatter();
            hnFrontMatter.FrontMatterTopicTitle = HNSchema.DecodeAttributeValue(node.Attributes["frontmattertopictitle"]);
            return hnFrontMatter;
		}
	} // public class HNFrontMatter

} // namespace DalleMex.
