using System.IO;
using System.Text;
using System.Xml;

namespace DalleMex.Conversion
{
	/// <summary>
	/// Request file of a conversion with one input file (for example stamp.xml): the calling URL,
	/// the input file and the output file, in the form of the compound PDF request file.
	/// </summary>
	public class HNSingleInputXml
	{
		public string OriginalUrl = "";
		public string InputFile = "";
		public string OutputFile = "";

		public void Serialize(string filePath)
		{
			using (FileStream fileStream = new FileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.Read | FileShare.Write | FileShare.Delete))
			{
				XmlTextWriter writer = new XmlTextWriter(fileStream, Encoding.UTF8);
				writer.WriteStartDocument();
				writer.WriteStartElement("SingleInput");
				writer.WriteAttributeString("OriginalUrl", OriginalUrl ?? "");
				writer.WriteStartElement("Input");
				writer.WriteStartElement("File");
				writer.WriteAttributeString("Path", InputFile ?? "");
				writer.WriteEndElement();
				writer.WriteEndElement();
				writer.WriteStartElement("Output");
				writer.WriteStartElement("File");
				writer.WriteAttributeString("Path", OutputFile ?? "");
				writer.WriteEndElement();
				writer.WriteEndElement();
				writer.WriteEndElement();
				writer.Flush();
			}
		}

		public static HNSingleInputXml Deserialize(string filePath)
		{
			XmlDocument document = new XmlDocument();
			document.XmlResolver = null;
			using (FileStream fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read | FileShare.Write | FileShare.Delete))
			{
				document.Load(fileStream);
			}
			HNSingleInputXml singleInputXml = new HNSingleInputXml();
			XmlNode node = document.DocumentElement.Attributes["OriginalUrl"];
			if (node != null) singleInputXml.OriginalUrl = node.Value;
			node = document.DocumentElement.SelectSingleNode("Input/File/@Path");
			if (node != null) singleInputXml.InputFile = node.Value;
			node = document.DocumentElement.SelectSingleNode("Output/File/@Path");
			if (node != null) singleInputXml.OutputFile = node.Value;
			return singleInputXml;
		}
	}
}
