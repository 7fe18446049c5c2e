/*
 * Holds the DMS server, transmission and publishing server configuration objects, creating each
 * one in the constructor and exposing it through a getter with no setter. ToXml builds an XML
 * document with a declaration, a stylesheet processing instruction and a DallemexConfiguration
 * root element, and writes only the transmission section inside that root.
 */
#region

using System;
using System.Text;

#endregion

namespace DalleMex.Common
{
  /// <summary>
  /// HNConfigurationAll
  /// </summary>
  public class HNConfigurationAll
  {
    private HNConfigurationDmsServer configurationDmsServer;
    /// <summary>
    /// Get the configurationDmsServer object
    /// </summary>
    public HNConfigurationDmsServer DmsServer
    {
      get
      {
        return configurationDmsServer;
      }
    }
    
    private HNConfigurationTransmission configurationTransmission;
    /// <summary>
    /// Transmission
    /// </summary>
    public HNConfigurationTransmission Transmission
    {
      get
      {
        return configurationTransmission;
      }
    }
    
    private HNConfigurationPublishingServer configurationPublishingServer;
    /// <summary>
    /// Get the publishing server configuration
    /// </summary>
    public HNConfigurationPublishingServer PublishingServer
    {
      get
      {
        return configurationPublishingServer;
      }
    }

    /// <summary>
    /// Constructor
    /// </summary>
    public HNConfigurationAll()
    {
      // All three sections are created here, so a new instance starts with default sections rather
      // than null ones.
      configurationDmsServer = new HNConfigurationDmsServer();
      configurationTransmission = new HNConfigurationTransmission();
      configurationPublishingServer = new HNConfigurationPublishingServer();
    }

    /// <summary>
    /// Returns the configuration in XML form.
    /// </summary>
    /// <returns>String of the configution in xml</returns>
    public String ToXml()
    {
      StringBuilder sb = new StringBuilder();
      String newLine = System.Environment.NewLine;

      // A single space is passed to the transmission section as its base indentation string.
      String ind = " ";

      // Each header line ends with Environment.NewLine, so the line endings follow the host
      // platform.
      sb.Append("<?xml version='1.0' encoding='utf-8' ?>").Append(newLine);
      sb.Append("<?xml-stylesheet href='./dallemexconfig.xsl' type='text/xsl'?>").Append(newLine);
      sb.Append("<DallemexConfiguration>").Append(newLine);

      if (configurationTransmission != null)
      {
        sb.Append(configurationTransmission.ToXml(ind));
      }

      sb.Append("</DallemexConfiguration>").Append(newLine);

      return sb.ToString();
    }
  }
}
