#region

using System;
using System.Xml;

#endregion

namespace DalleMex.Common.Schema
{

  ///<summary>
  ///A hyperlink element.
  ///<br>
  ///<table  border="1" cellspacing="0" cellpadding="3">
  ///<tbody>
  ///<tr>
  ///<td>
  ///<pre>
  ///&lt;hyperlink name ="<em>hyperlink_name</em>"
  ///           titlesubtractors = "<em>title_subtractor_list</em>"
  ///     publicationsubtractors = "<em>publication_subtractors_list</em>"
  ///                      frame = "_blank | frame_name | _parent | _self | _top"
  ///  searchparameterstargettopictitle ="<em>xpath_expression</em>"
  ///  searchparameterspublicationtitle = "<em>xpath_expression</em>"
  ///                   database = "Built-in" | "All My Topics" | "<em>user_db_name</em>"
  ///                 linkresolutionaspx = "<em>link_resolution_aspx</em>"
  ///           additionalparameters =  "<em>aspx_parameters</em>"
  ///&gt;
  ///</pre>
  ///</td>
  ///</tr>
  ///</tbody>
  ///</table>
  ///</br>
  ///<p>The <code>&lt;hyperlink&gt;</code> element has the following attributes:</p>
  ///<dl>
  ///<dt>name</dt>
  ///<dd>The name for the entity. The name must be unique among the hyperlink element names.</dd>
  ///<dt>titlesubtractors</dt>
  ///<dd>A <code>subtactors_list</code> to use when determining the TargetTopicTitle for a <code>match-range</code>.
  ///See the description in the
  ///<code>dallemexconf</code> schema.</dd>
  ///<dt> publicationsubtractors</dt>
  ///<dd>A <code>subtactors_list</code> to use when determining the Publication for <code>match-range</code>.
  ///See the description in the
  ///<code>dallemexconf</code> schema.</dd>
  ///<dt>frame</dt>
  ///<dd>Determines the target frame for a the link.<br/>
  ///<code>_blank</code> to open a new window and load document.<br/>
  ///<code>frame_name</code> to load document in a frame with the specified name.<br/>
  ///<code>_parent</code> to load document in the immediate parent frame of refering document.<br/>
  ///<code>_self</code> to load document in the current frame.<br/>
  ///<code>_top</code> to load document in the current window. Any frames within the window are discarded.</dd>
  ///<dt>searchparameterstargettopictitle</dt>
  ///<dd>An xpath expression that matches the title node (probably meta-data or possibly within content) within a 'Publication'
  ///that points to the Target Topic. Defaults to the configured Publication's XPath for SearchParametersTopicTitle.</dd>
  ///<dt>searchparameterspublicationtitle</dt>
  ///<dd>An xpath expression that matches the title node (probably meta-data or possibly within content) of the
  ///Publication itself. Generally, this SearchParameter will need to point <i>above</i>
  ///the Target Topic Node searched for by the searchparameterstargettopictitle xpath. As such, the xpath (when
  ///searching an XML source) generally should start with '..' or possibly '/'. Defaults to the configured Publication's XPath for SearchParametersPublicationTitle.</dd>
  ///<dt>database</dt>
  ///<dd>The database to search within for the Target Topic. May be "Built-in","All My Topics" or a user defined database. Defaults to the configured Publication's Database.</dd>
  ///<dt>linkresolutionaspx</dt>
  ///<dd>The aspx to redirect the href to, in the event that it does not physically reside on the same server where this hyperlink match
  ///was generated. This aspx gets called with the same query parameters that the original href had, except that each of the original query parameters
  ///are URLEncoded.
  ///This is typically necessary to ensure that most href value applications are funcitonal, as the client's browser will use the current host to resolved any
  ///relative URLs, which will typically not match where the application resources will be located.</dd>
  ///<dt>additionalparameters</dt>
  ///<dd>Additional parameters to pass directly on the query string for the link resolution process. Must to referenced via the aspx if you want to use them.</dd>
  ///</dl>
  ///
  ///</summary>

  public class HNHyperlinkDetection
  {
    /// <summary>
    /// The matcher
    /// </summary>
    public HNMatcher Matcher = null;

    /// <summary><para>The value of the 'name' attribute.</para></summary>

    public String Name = "";

    /// <summary><para>The value of the 'titlesubtractors' attribute.</para></summary>

    public String SubtractionMatchersProducingTargetTopicTitle = "";

    /// <summary><para>The value of the 'searchfortargettopics' attribute.</para></summary>

    public String SearchForTargetTopics = "";

    /// <summary><para>The value of the 'publicationsubtractors' attribute.</para></summary>

    public String SubtractionMatchersProducingPublicationTitle = "";

    /// <summary><para>The value of the 'frame' attribute.</para></summary>

    public String Frame = "";

    /// <summary><para>The value of the 'database' attribute.</para></summary>

    public String DatabaseToSearch = "";

    /// <summary><para>The value of the 'linkresolutionaspx' attribute.</para></summary>

    public String LinkResolutionASPX = "";

    /// <summary><para>The value of the 'additionalparameters' attribute.</para></summary>

    public String AdditionalParameters = "";

    /// <summary><para>The value of the 'searchparameterstargettopictitle' attribute.</para></summary>
    public String TargetTopicTitle = "%T";

    /// <summary><para>The value of the 'searchparameterspublicationtitle' attribute.</para></summary>
    public String PublicationTitle = "";

    /// <summary>
    /// Constructor
    /// </summary>
    public HNHyperlinkDetection()
    {
    }

    /// <summary>
    /// Identifies the item as a string
    /// </summary>
    /// <returns></returns>
    public override String ToString()
    {
      return Name;
    }

    /// <summary>
    /// Returns the current state of the hyperlink element as Xml.
    /// </summary>
    /// <param name="indent">An indentation string</param>
    /// <returns>an xml string</returns>
    public String ToXmlString(String indent)
    {
      // Nested matcher XML is indented one space deeper than this element.
      String ind2space = indent + " ";

      String suggestion = indent + "<hyperlink";
      // The "\n" falls inside the start tag, between attributes, where XML allows whitespace, so
      // it does not change the parsed values.
      suggestion += " name=\"" + HNSchema.EncodeAttributeValue(Name) + "\"\n";
      suggestion += " titlesubtractors=\"" + HNSchema.EncodeAttributeValue(SubtractionMatchersProducingTargetTopicTitle) +
                    "\"";
      suggestion += " searchfortargettopics=\"" + HNSchema.EncodeAttributeValue(SearchForTargetTopics) + "\"";
      // The space before '=' is legal XML whitespace; LoadFromXml still reads this attribute as
      // "publicationsubtractors".
      suggestion += " publicationsubtractors =\"" +
                    HNSchema.EncodeAttributeValue(SubtractionMatchersProducingPublicationTitle) + "\"";
      suggestion += " frame=\"" + HNSchema.EncodeAttributeValue(Frame) + "\"";
      // An empty title is written as an empty attribute without going through
      // EncodeAttributeValue. An unchanged instance writes the "%T" default.
      suggestion += " searchparameterstargettopictitle=\"" +
                    ((TargetTopicTitle == "") ? "" : HNSchema.EncodeAttributeValue(TargetTopicTitle)) + "\"";
      suggestion += " searchparameterspublicationtitle=\"" + HNSchema.EncodeAttributeValue(PublicationTitle) + "\"";
      suggestion += " database=\"" + HNSchema.EncodeAttributeValue(DatabaseToSearch) + "\"";
      suggestion += " linkresolutionaspx=\"" + HNSchema.EncodeAttributeValue(LinkResolutionASPX) + "\"";
      suggestion += " additionalparameters=\"" + HNSchema.EncodeAttributeValue(AdditionalParameters) + "\"";
      // The start tag always ends with '>' and no newline, so matcher XML follows straight after
      // it. The element is never self-closing, even without a matcher.
      suggestion += ">";

      // With no matcher, or after LoadFromXml saw an unknown matcher type, the element has no
      // content between its tags.
      if (Matcher != null)
      {
        suggestion += Matcher.ToXmlString(ind2space);
      }

      // Each element ends with Environment.NewLine, so elements written one after another each
      // start on their own line.
      suggestion += indent + "</hyperlink>" + System.Environment.NewLine;

      return suggestion;
    }

    /// <summary>
    /// Deserializes an Xml into a HNHyperlinkDetection.
    /// </summary>
    /// <param name="node">The xml node fragment.</param>
    /// <returns>an HNHyperlinkDetection, or an empty one if 'node' was null.</returns>
    public static HNHyperlinkDetection LoadFromXml(XmlNode node)
    {
      // A null node yields the field defaults: "%T" for TargetTopicTitle, "" elsewhere, and a null
      // Matcher.
      if (node == null)
      {
        return new HNHyperlinkDetection();
      }

      HNHyperlinkDetection ret = new HNHyperlinkDetection();

      // Every field is assigned whatever DecodeAttributeValue returns for the attribute, so the
      // "%T" default never survives loading from a real node. A missing attribute reaches
      // DecodeAttributeValue as null from the attribute indexer.
      ret.Name = HNSchema.DecodeAttributeValue(node.Attributes["name"]);
      ret.SubtractionMatchersProducingTargetTopicTitle =
        HNSchema.DecodeAttributeValue(node.Attributes["titlesubtractors"]);
      ret.SearchForTargetTopics = HNSchema.DecodeAttributeValue(node.Attributes["searchfortargettopics"]);

      ret.SubtractionMatchersProducingPublicationTitle =
        HNSchema.DecodeAttributeValue(node.Attributes["publicationsubtractors"]);

      ret.Frame = HNSchema.DecodeAttributeValue(node.Attributes["frame"]);
      ret.TargetTopicTitle = HNSchema.DecodeAttributeValue(node.Attributes["searchparameterstargettopictitle"]);
      ret.PublicationTitle = HNSchema.DecodeAttributeValue(node.Attributes["searchparameterspublicationtitle"]);
      ret.DatabaseToSearch = HNSchema.DecodeAttributeValue(node.Attributes["database"]);
      ret.LinkResolutionASPX = HNSchema.DecodeAttributeValue(node.Attributes["linkresolutionaspx"]);
      ret.AdditionalParameters = HNSchema.DecodeAttributeValue(node.Attributes["additionalparameters"]);

      // Only the first direct child named "matcher" is read; any further ones are ignored.
      XmlNode matcherNode = node.SelectSingleNode("matcher");
      if (matcherNode != null)
      {
        // A matcher element must carry a "type" attribute; without it the indexer returns null and
        // reading Value throws. Type names are compared case-sensitively.
        switch (matcherNode.Attributes["type"].Value)
        {
          case "style":
            ret.Matcher = HNStyleMatcher.LoadFromXml(matcherNode);
            break;
          case "format":
            ret.Matcher = HNFormatMatcher.LoadFromXml(matcherNode);
            break;
          case "pattern":
            ret.Matcher = HNPatternMatcher.LoadFromXml(matcherNode);
            break;
          // An unrecognised type leaves Matcher null instead of failing.
          default:
            break;
        }
      }

      return ret;
    }
  }
}
