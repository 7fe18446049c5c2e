/*
 * Holds the text of a schema description and converts it to and from a description XML element,
 * encoding and decoding through HNSchema's attribute helpers.
 */
namespace DalleMex.Common.Schema
{
  using System;

  public class HNSchemaDescription
  {
    public string SchemaDescription="";
    public string SchemaImport="";
    public string SchemaExport="";

    public HNSchemaDescription() {}

    public override string ToString()
    {
      return SchemaDescription;
    }

    public string ToXmlString(string indent)
    {
      return indent+"<description schemadescription=\""
        +HNSchema.EncodeAttributeValue(SchemaDescription)
        +"\" />"+Environment.NewLine;
    }

    public static HNSchemaDescription LoadFromXml(System.Xml.XmlNode node)
    {
      // A missing node gives an empty description instead of an error.
      if(node==null)
        return new HNSchemaDescription();

      HNSchemaDescription result=new HNSchemaDescription();
      // The attribute node itself is passed in, so DecodeAttributeValue is left to handle an
      // absent attribute.
      result.SchemaDescription=HNSchema.DecodeAttributeValue(node.Attributes["schemadescription"]);
      return result;
    }
  }
}
