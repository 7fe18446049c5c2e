/*
 * Builds a name-keyed set of HNTransformer objects from the Transformer children of a node, using
 * already-parsed publishers, and looks them up by name.
 */
using System.Xml;

namespace DalleMex.Common.Configuration.PublishingServer
{
	public class HNTransformerCollection
	{
		private System.Collections.Hashtable transformers = new System.Collections.Hashtable();

		public HNTransformerCollection(XmlNode node, ref HNPublisherCollection publishers){
			XmlNodeList transformerNodes = node.SelectNodes("Transformer");
			for (int i = 0; i < transformerNodes.Count; i++){
				HNTransformer transformer = new HNTransformer(transformerNodes[i], ref publishers);
				// Hashtable.Add throws ArgumentException when two Transformer elements share a
				// Name.
				transformers.Add(transformer.Name, transformer);
			}
		}

		public HNTransformer this[string key]
		{
			get
			{
				// Returns null for an unknown name instead of throwing.
				return (HNTransformer) (transformers.ContainsKey(key) ? transformers[key] : null);
			}
		}
	}
}
