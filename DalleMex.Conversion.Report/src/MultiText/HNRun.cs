namespace DalleMex.Conversion.Report.MultiText
{
    using System;
    using System.Collections.Generic;
    using System.Text;
    using System.Xml;

    public class HNRun : HNAbstractElement
    {
        HNRunProperties parentRunProperties;
        HNRunProperties runProperties;
        List<HNAbstractElement> elements;

        public HNRun(XmlNode node, HNRunProperties parentRunProperties)
            : base(node)
        {
            this.parentRunProperties = parentRunProperties;
            // This node's own properties object is built from parentRunProperties; the tag
            // settings below are made on it, not on the parent's object.
            this.runProperties = new HNRunProperties(parentRunProperties);
            elements = new List<HNAbstractElement>();

            // Tags are matched by exact, case-sensitive local name.
            switch(node.LocalName)
            {
                case "strong":
                    runProperties.Bold = "true";
                    break;
                case "em":
                    runProperties.Italics = "true";
                    break;
                case "u":
                    runProperties.Underline = "single";
                    break;
                case "font":
                    string val;
                    int index;
                    // Reads only the face, color, size and style attributes; other attributes are
                    // ignored.
                    foreach(XmlAttribute attr in node.Attributes)
                    {
                        switch(attr.LocalName)
                        {
                            case "face":
                                runProperties.FontFamily = attr.Value;
                                break;
                            case "color":
                                runProperties.Color = attr.Value;
                                break;
                            case "size":
                                // HTML sizes 1 to 6 map to Word half-points, so "1" gives 18,
                                // which is 9pt. Any other value, including "7" or "+1", gives 72
                                // (36pt).
                                switch(attr.Value)
                                {
                                    case "1": //9pt
                                        runProperties.FontSize = "18";
                                        break;
                                    case "2": //10pt
                                        runProperties.FontSize = "20";
                                        break;
                                    case "3": //11pt
                                        runProperties.FontSize = "22";
                                        break;
                                    case "4": //12pt
                                        runProperties.FontSize = "24";
                                        break;
                                    case "5": //16pt
                                        runProperties.FontSize = "32";
                                        break;
                                    case "6": //24pt
                                        runProperties.FontSize = "48";
                                        break;
                                    default: //36pt
                                        runProperties.FontSize = "72";
                                        break;
                                }                                
                                break;
                            // Only background-color is read from the style. For example,
                            // "color:red; background-color: #ff0 ;x" is cut 17 characters after
                            // the key to " #ff0 ;x". It is then cut at ';' and trimmed to "#ff0".
                            case "style":
                                val = attr.Value;
                                index = val.IndexOf("background-color:");
                                if(index > -1)
                                {
                                    val = val.Substring(index + 17);
                                    index = val.IndexOf(";");
                                    if(index > -1)
                                    {
                                        val = val.Substring(0, index);
                                    }
                                    runProperties.BackgroundColor = val.Trim();
                                }

                                break;
                        }
                    }
                    break;
                case "br":
                    // A br node becomes a fixed Word line-break element.
                    elements.Add(new HNWordElement("<w:br/>"));
                    break;
                case "#text":
                    elements.Add(new HNText(node)); 
                    break;
            }

            // Children are parsed for every node type, so formatting set above reaches all
            // descendants.
            parseNodes(node.ChildNodes);
        }

        /// <summary>
        /// Each child becomes an HNRun that receives this node's runProperties as its parent.
        /// </summary>
        void parseNodes(XmlNodeList nodes)
        {
            if(nodes == null)
                return;

            for(int i = 0, count = nodes.Count; i < count; i++)
            {
                elements.Add(new HNRun(nodes[i], runProperties));
            }
        }
        
        /// <summary>
        /// Text elements are wrapped in a w:r that carries this run's properties; nested runs and
        /// fixed elements are emitted as they are. For example, with
        /// &lt;strong&gt;a&lt;/strong&gt;, the strong run sets Bold, and the text node's own HNRun
        /// emits &lt;w:r&gt;, its properties' XML and "a", then &lt;/w:r&gt;.
        /// </summary>
        public override string ToDocumentXml()
        {
            StringBuilder sb = new StringBuilder();
            for(int i = 0, count = elements.Count; i < count; i++)
            {
                if(elements[i] is HNText)
                {
                    sb.Append("<w:r>");
                    if(runProperties != null)
                        sb.Append(runProperties.DocumentXml);                       
                    sb.Append(elements[i].ToDocumentXml());  
                    sb.Append("</w:r>");
                }   
                else
                {
                    sb.Append(elements[i].ToDocumentXml());   
                }            
            }
            return sb.ToString();
        }
    }
}
