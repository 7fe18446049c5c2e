/*
 * Reads a custom configuration section and keeps its Navigation, ExternalUrls and Home child
 * elements in a Sections object, which the Navigation control fetches through
 * ConfigurationManager.GetSection.
 */
using System.Xml;
using System.Web;
using System.Configuration;

namespace DalleMex.Administration.Web.Configuration
{
	public class Sections
	{
		public XmlNode Navigation;
		public XmlNode ExternalUrls;
		public XmlNode Home;
	}

	public class Handler : System.Configuration.IConfigurationSectionHandler
	{
		public Handler()
		{
		}
		public object Create(object parent, object configContext, XmlNode section)
		{
			Sections settings = new Sections();
			// Names are matched exactly and case-sensitively, and other children are ignored. A
			// repeated name keeps the last element, and an absent name stays null.
			foreach(XmlNode node in section.ChildNodes)
			{
				if(node.Name == "Navigation")
				{
					settings.Navigation = node;
				}
				if(node.Name == "ExternalUrls")
				{
					settings.ExternalUrls = node;
				}
				if(node.Name == "Home")
				{
					settings.Home = node;
				}
			}
			return settings;
		}
	}
}
