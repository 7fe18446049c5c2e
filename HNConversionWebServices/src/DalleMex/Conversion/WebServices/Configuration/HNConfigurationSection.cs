using System;
using System.Configuration;
using System.Net;

namespace DalleMex.Conversion.WebServices.Configuration
{
	/// <summary>
	/// The "dallemex.conversion" section of the conversion web services: the Stamper services that
	/// Manager asks for their performance index.
	/// </summary>
	public class HNConfigurationSection : ConfigurationSection
	{
		[ConfigurationProperty("stamperUrls")]
		public HNStamperUrlElementCollection StamperUrls
		{
			get { return (HNStamperUrlElementCollection)this["stamperUrls"]; }
		}
	}

	/// <summary>
	/// The Stamper services (add elements) and the timeout of a call to one, in milliseconds.
	/// </summary>
	[ConfigurationCollection(typeof(HNStamperUrlElement))]
	public class HNStamperUrlElementCollection : ConfigurationElementCollection
	{
		[ConfigurationProperty("timeout", DefaultValue = 100000)]
		public int Timeout
		{
			get { return (int)this["timeout"]; }
		}

		public HNStamperUrlElement this[int index]
		{
			get { return (HNStamperUrlElement)BaseGet(index); }
		}

		protected override ConfigurationElement CreateNewElement()
		{
			return new HNStamperUrlElement();
		}

		protected override object GetElementKey(ConfigurationElement element)
		{
			return ((HNStamperUrlElement)element).Url;
		}
	}

	/// <summary>
	/// One Stamper service: its URL, the account it is called with (the process's own when no user
	/// is given) and the proxy it is reached through (none when not given).
	/// </summary>
	public class HNStamperUrlElement : ConfigurationElement
	{
		[ConfigurationProperty("url", IsRequired = true, IsKey = true)]
		public string Url
		{
			get { return (string)this["url"]; }
		}

		[ConfigurationProperty("user", DefaultValue = "")]
		public string User
		{
			get { return (string)this["user"]; }
		}

		[ConfigurationProperty("password", DefaultValue = "")]
		public string Password
		{
			get { return (string)this["password"]; }
		}

		[ConfigurationProperty("proxy", DefaultValue = "")]
		public string ProxyUrl
		{
			get { return (string)this["proxy"]; }
		}

		public ICredentials Credentials
		{
			get { return String.IsNullOrEmpty(User) ? CredentialCache.DefaultCredentials : new NetworkCredential(User, Password); }
		}

		public IWebProxy Proxy
		{
			get { return String.IsNullOrEmpty(ProxyUrl) ? null : new WebProxy(ProxyUrl); }
		}
	}
}
