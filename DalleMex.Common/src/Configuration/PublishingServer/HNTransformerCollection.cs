/*
 * Builds a name-keyed collection of HNTransformer objects, one for each "Transformer" child
 * element of the given node, passing the publisher collection to every constructor; items can be
 * read by position or by name.
 */
using System.Xml;
using System.Collections.Specialized;

namespace DalleMex.Common.Configuration.PublishingServer
{
	public class HNTransformerCollection : NameObjectCollectionBase
	{
		public HNTransformer this[int index]{ get { return (HNTransformer) BaseGet(index); } }
		public HNTransformer this[string key]{ get { return (HNTransformer) BaseGet(key); } }

		public HNTransformerCollection(XmlNode node, ref HNPublisherCollection publishers)
		{
			XmlNodeList transformers = node.SelectNodes("Transformer");
			for (int i=0; i<transformers.Count; i++) {
				HNTransformer transformer = new HNTransformer(transformers[i], ref publishers);
				BaseAdd(transformer.Name, transformer);
			}
		}
	}
}
