/*
 * Creates the DMS server, transmission and publishing server configuration objects together, and
 * serializes them as one XML document. ToXml writes only the transmission section; the other two
 * are reachable through properties but are not exported.
 */
using System;
using System.Text;
using System.Security;
using System.Security.Permissions;


namespace DalleMex.Common
{
	public class HNConfigurationAll
	{
		private HNConfigurationDmsServer configurationDmsServer;
		private HNConfigurationTransmission configurationTransmission;
		private HNConfigurationPublishingServer configurationPublishingServer;

		public HNConfigurationDmsServer DmsServer
		{
			get { return configurationDmsServer; }
		}

		public HNConfigurationTransmission Transmission
		{
			get { return configurationTransmission; }
		}

		public HNConfigurationPublishingServer PublishingServer
		{
			get { return configurationPublishingServer; }
		}

		/// <summary>
		/// The three sub-configurations are built in this order, so an exception from any of their
		/// constructors propagates out of this one.
		/// </summary>
		public HNConfigurationAll()
		{
			configurationDmsServer = new HNConfigurationDmsServer();
			configurationTransmission = new HNConfigurationTransmission();
			configurationPublishingServer  = new HNConfigurationPublishingServer();
		}

		public string ToXml()
		{	StringBuilder sb = new StringBuilder();
			String nl = Environment.NewLine;
			String indent = " ";
			// xml prolog + stylesheet
			sb.Append("<?xml version='1.0' encoding='utf-8' ?>").Append(nl);
			sb.Append("<?xml-stylesheet href='./dallemexconfig.xsl' type='text/xsl'?>").Append(nl);
			// for the moment only export transmission configuration section
			sb.Append("<DallemexConfiguration>").Append(nl);
			// A null transmission section yields an empty DallemexConfiguration element.
			if (configurationTransmission != null)
				sb.Append(configurationTransmission.ToXml(indent));
			sb.Append("</DallemexConfiguration>").Append(nl);

			return sb.ToString();
		}
	}
}
