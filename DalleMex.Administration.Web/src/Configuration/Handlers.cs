/*
 * Turns the DalleMex/Administration config section into a Sections object whose fields hold its
 * Navigation, ExternalUrls and Home child elements, so callers such as IframeApplicationWrapper
 * can query them with XPath.
 */
using System.Xml.XPath;

namespace DalleMex.Administration.Web.Configuration {
	using System;
	using System.Configuration;
	using System.Xml;

	public class Sections {
        public System.Xml.XmlNode Navigation;
        public System.Xml.XmlNode ExternalUrls;
        public System.Xml.XmlNode Home;
        public Sections() {
        }
    }

	public class Handler: IConfigurationSectionHandler {
		public Handler() {}
        public Object Create(Object parent, Object configContext, XmlNode section) {

			Sections sect = new Sections();

            // Names are matched case-sensitively. If a name repeats, the last node wins, and a
            // missing element leaves its field null.
            foreach (XmlNode node in section.ChildNodes) {
                if (node.Name == "Navigation")
                    sect.Navigation = node;
                if (node.Name == "ExternalUrls")
                    sect.ExternalUrls = node;
                if (node.Name == "Home")
                    sect.Home = node;
            }
			
			return sect;
		}
	}
}
