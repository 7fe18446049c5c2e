using System;
using System.Xml;
using DalleMex.Common.Utilities;

namespace DalleMex.Conversion.Hypertext.EPub
{
    /// <summary>
    /// Table-of-contents entry built from a topic XML node; instances sort by Sorter, so a sorted
    /// list follows the seqNum order.
    /// </summary>
    public class HNEPubTopic : IComparable
    {
        public int Sorter;
        public string ParentUnid;
        public string Unid;
        public bool HasCildren;
        public string Id;
        public string Reference;
        public string CssReference;
        public string Title;

        /* ====================================================================================================================== */
        /* Constructors                                                                                                           */
        /* ====================================================================================================================== */
        public HNEPubTopic() { }

        /// <summary>
        /// Every attribute read here must be present; a missing one fails on the null Attributes
        /// lookup, and a non-numeric seqNum makes Int32.Parse throw.
        /// </summary>
        public HNEPubTopic(XmlNode topicNode, string sorterFormat)
        {
            Sorter = Int32.Parse(topicNode.Attributes["seqNum"].Value);
            ParentUnid = topicNode.Attributes["parentUnid"].Value;
            Unid = topicNode.Attributes["unid"].Value;
            HasCildren = topicNode.Attributes["childSize"].Value!="0";
            // Id, Reference and CssReference all derive from multiNum, e.g. multiNum "7" gives
            // "topic-7", "topic-7.xml" and "css/topic-7.css".
            Id = String.Format("topic-{0}", topicNode.Attributes["multiNum"].Value);
            Reference = String.Format("{0}.xml", Id);
            CssReference = String.Format("css/{0}.css", Id);
            Title = XmlUtilities.XmlEncode(topicNode.Attributes["heading"].Value);
        }

		/* ====================================================================================================================== */
		/* Public methodes                                                                                                        */
		/* ====================================================================================================================== */
		public int CompareTo(Object topicObject)
		{
			// Comparing with null or any other type throws instead of ordering it.
			if (topicObject is HNEPubTopic)
			{
				HNEPubTopic topic = (HNEPubTopic) topicObject;
				return Sorter.CompareTo(topic.Sorter);
			}

			throw new ArgumentException("object is not a HNEPubTopic");
		}
    }
}
