/*
 * Builds a name-keyed table of publishers from the Publisher children of a configuration node, and
 * looks them up by name.
 */
using System.Xml;
using System.Collections;
using System.Security;
using System.Security.Permissions;

namespace DalleMex.Common.Configuration.PublishingServer
{
	public class HNPublisherCollection
	{
		private Hashtable publishers = new Hashtable();

		public HNPublisherCollection()
		{
		}

		public HNPublisherCollection(XmlNode node)
		{
			XmlNodeList list = node.SelectNodes("Publisher");

			for (int i = 0; i < list.Count; i++)
			{
				HNPublisher publisher = new HNPublisher(list[i]);
				// Two Publisher elements with the same name make Hashtable.Add throw an
				// ArgumentException.
				publishers.Add(publisher.Name, publisher);
			}
		}

		public HNPublisher this[string key]
		{
			get { return (HNPublisher)(publishers.ContainsKey(key) ? publishers[key] : null); }
			set { publishers[key] = value; }
		}

	}
}
