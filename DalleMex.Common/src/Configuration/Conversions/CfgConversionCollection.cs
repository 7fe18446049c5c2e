/*
 * Builds a name-keyed collection of CfgConversion objects from an XML node, first gathering the
 * Properties/Property name/value pairs and then handing that one shared collection to every
 * Conversion child.
 */
namespace DalleMex.Common.Configuration.Conversions
{
  using System.Collections.Specialized;
  using System.Xml;

  public class CfgConversionCollection : NameObjectCollectionBase
  {
    public CfgConversionCollection(){}
    public CfgConversionCollection(XmlNode node)
    {
      // A null node leaves the collection empty, the same as the parameterless constructor.
      if(node==null)return;

      XmlNodeList nl;
      string name,value;

      NameValueCollection properties=new NameValueCollection();
      nl=node.SelectNodes("Properties/Property");
      for(int i=0,j=nl.Count;i<j;i++)
      {
        name=nl[i].Attributes["Name"].Value;
        value=nl[i].Attributes["Value"].Value;
        // NameValueCollection merges a repeated name into one comma-separated value.
        properties.Add(name,value);
      }

      nl=node.SelectNodes("Conversion");
      for(int i=0,j=nl.Count;i<j;i++)
      {
        CfgConversion conv=new CfgConversion(nl[i],properties);
        BaseAdd(conv.Name,conv);
      }
    }

    public CfgConversion this[int index]
    {
      get { return (CfgConversion)BaseGet(index); }
      // Removing and then re-adding puts the replacement at the end, so the indexes of the later
      // items shift.
      set { BaseRemoveAt(index); BaseAdd(value.Name,value); }
    }

    public CfgConversion this[string name]
    {
      get { return (CfgConversion)BaseGet(name); }
    }

    public void Add(CfgConversion conversion)
    { BaseAdd(conversion.Name,conversion); }

    public void Remove(CfgConversion conversion)
    { BaseRemove(conversion.Name); }
  }
}
