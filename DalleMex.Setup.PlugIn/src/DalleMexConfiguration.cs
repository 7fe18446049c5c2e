/*
 * Wraps the HNConfigAdmin model that is saved as dallemexconfig.xml in the DalleMex folder, and a
 * default configuration from the install-mode folder that is loaded on first use and queried by
 * XPath. When the model has children, Save writes it and then, whether or not that write
 * succeeded, records the config file path and related settings in the machine-wide .NET
 * configuration file and refreshes appSettings. When the model is empty, Save deletes any existing
 * config file and leaves the machine configuration alone. SetPathInMachineConfig creates
 * appSettings if it is missing and adds or overwrites each key it owns.
 */
using System;

using System.Xml;
using HNConfiguration.Model;
using System.IO;
using System.Configuration;
using System.Runtime.InteropServices;

namespace DalleMex.Setup.PlugIn
{
    public class DalleMexConfiguration
    {
        /// <summary>
        /// Set in the constructor and not replaced by any code shown here.
        /// </summary>
        private HNConfigAdmin _hnConfigAdmin;            
        /// <summary>
        /// Cache for DefaultConfig. Null means the default file has not been looked at yet.
        /// </summary>
        private XmlDocument _xml = null;

        /// <summary>
        /// Gets the DalleMex Configuration Instance which is deserialized.
        /// </summary>
        /// <value>An instance of HNConfiguration.Model.HNConfigAdmin which is the deserialization of an XML file.</value>
        public HNConfigAdmin HnConfigAdmin
        {
            get
            {
                return _hnConfigAdmin;
            }
        }        
        public string ConfigFile
        {
            get
            {
                // Recomputed on every call, so it follows changes to PlugInContext.DallemexFolder.
                return Path.Combine(PlugInContext.DallemexFolder, "dallemexconfig.xml");
            }
        }
        public string DefaultConfigFile
        {
            get
            {
                // Like ConfigFile, this is rebuilt from PlugInContext on every read.
                return Path.Combine(PlugInContext.InstallModeFolder, "dallemexconfig_default.xml");
            }
        }

        public XmlDocument DefaultConfig
        {
            get
            {
                // The document is built once. If the default file is missing at that moment, an
                // empty document is cached and later reads do not look for the file again.
                if (_xml == null)
                {
                    _xml = new XmlDocument();
                    _xml.XmlResolver = null;
                    if (File.Exists(DefaultConfigFile))
                    {
                        FileStream fs = new FileStream(this.DefaultConfigFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);
                        _xml.Load(fs);
                    }
                }
                return _xml;
            }
        }

        public XmlNode GetElement(string srchElement)
        {
            XmlNode _xmlNode = null;
            // A null or empty query returns null without loading the default configuration.
            if (!String.IsNullOrEmpty(srchElement))
            {
                // Against an empty document (no default file), this returns null for any query.
                _xmlNode = DefaultConfig.SelectSingleNode(srchElement);
            }
            return _xmlNode;
        }

        public DalleMexConfiguration()
        {
            this._hnConfigAdmin = new HNConfigAdmin();
        }

        public void Save()
        {
            // A model with no children counts as nothing to save.
            if (this._hnConfigAdmin != null && this._hnConfigAdmin.AllChildren.Length > 0)
            {
                try
                {
                    this.HnConfigAdmin.SaveAs(this.ConfigFile);
                }
                catch (HNConfigurationException ex)
                {
                    // The caller gets a plain Exception that carries only the messages; the
                    // original exception object is not attached.
                    throw new Exception("Error occured while creating / updating DalleMex Configuration file due to:" + Environment.NewLine + ex.Message + ": " + ex.InnerException.Message);
                }
                finally
                {
                    // Runs even when SaveAs fails. If it throws itself, its exception replaces the
                    // one raised from the catch block.
                    this.SetPathInMachineConfig();
                    // Without this refresh, ConfigurationManager in this process would keep
                    // returning the appSettings values it had already cached.
                    ConfigurationManager.RefreshSection("appSettings");
                }
            }
            else if (File.Exists(this.ConfigFile))
            {
                // Deletes a config file left from an earlier run, so an empty model leaves no file
                // behind.
                File.Delete(this.ConfigFile);
            }
        }

        public void SetPathInMachineConfig()
        {
            try
            {
                // Path of the machine.config that belongs to the running runtime. Changes made
                // here affect every application on that runtime.
                string machineConfigFile = RuntimeEnvironment.SystemConfigurationFile;
                XmlDocument xml = new XmlDocument();
                xml.XmlResolver = null;
                xml.Load(machineConfigFile);
                XmlElement xnConfiguration = (XmlElement)xml.SelectSingleNode(@"/configuration");
                // Looked up only as a direct child of the configuration element.
                XmlElement xnAppSettings = (XmlElement)xnConfiguration.SelectSingleNode(@"appSettings");
                if (xnAppSettings == null)
                {
                    // replace the commented-out appSettings sample with a new appSettings element
                    XmlNode commentNode = null;
                    XmlNode shiftAfterNode = null;
                    XmlNode root = xml.DocumentElement;
                    // Looks for the first comment directly under the root whose text contains an
                    // appSettings sample.
                    for (int i = 0; i < root.ChildNodes.Count; i++)
                    {
                        if (root.ChildNodes.Item(i).NodeType == XmlNodeType.Comment)
                        {
                            commentNode = root.ChildNodes.Item(i);
                            if(commentNode != null && commentNode.InnerText.IndexOf(@"<appSettings>") >= 0)
                            {
                                // Keeps the sibling just before the comment so the new element can
                                // take the comment's place in the file.
                                shiftAfterNode = root.ChildNodes.Item(i-1);
                                root.RemoveChild(commentNode);
                                break;
                            }                            
                        }
                    }

                    // The variable is reused here and now holds the new appSettings element, not a
                    // comment.
                    commentNode = xml.CreateElement(@"appSettings");
                    if (shiftAfterNode != null)
                    {
                        xnAppSettings = (XmlElement)root.InsertAfter(commentNode, shiftAfterNode);
                    }
                    else
                    {
                        // With no matching comment, the new element goes at the end of
                        // configuration.
                        xnAppSettings = (XmlElement)xnConfiguration.AppendChild(commentNode);
                    }
                }
                // Each key below follows the same pattern: find the add element with that key,
                // create one if it is missing, then set its value. Values already present are
                // overwritten on every run.
                XmlElement xe = (XmlElement)xnAppSettings.SelectSingleNode(string.Format("add[@key='{0}']", "HNConfigurationFile"));
                if (xe == null)
                {
                    xe = xml.CreateElement("add");
                    xnAppSettings.AppendChild(xe);
                }
                xe.SetAttribute("key", "HNConfigurationFile");
                xe.SetAttribute("value", this.ConfigFile);

                xe = (XmlElement)xnAppSettings.SelectSingleNode(string.Format("add[@key='{0}']", "HNSoapMessageCryptKey"));
                if (xe == null)
                {
                    xe = xml.CreateElement("add");
                    xnAppSettings.AppendChild(xe);
                }
                xe.SetAttribute("key", "HNSoapMessageCryptKey");
                xe.SetAttribute("value", "<SOAP_MESSAGE_CRYPT_KEY>");

                xe = (XmlElement)xnAppSettings.SelectSingleNode(string.Format("add[@key='{0}']", "HNHDSUserEncryptKey"));
                if (xe == null)
                {
                    xe = xml.CreateElement("add");
                    xnAppSettings.AppendChild(xe);
                }
                xe.SetAttribute("key", "HNHDSUserEncryptKey");
                xe.SetAttribute("value", "<HDS_USER_ENCRYPT_KEY>");

                xe = (XmlElement)xnAppSettings.SelectSingleNode(string.Format("add[@key='{0}']", "HNDocumentConversionTimeoutSeconds"));
                if (xe == null)
                {
                    xe = xml.CreateElement("add");
                    xnAppSettings.AppendChild(xe);
                }
                xe.SetAttribute("key", "HNDocumentConversionTimeoutSeconds");
                xe.SetAttribute("value", "120");


                xe = (XmlElement)xnAppSettings.SelectSingleNode(string.Format("add[@key='{0}']", "HNCompanyName"));
                if (xe == null)
                {
                    xe = xml.CreateElement("add");
                    xnAppSettings.AppendChild(xe);
                }
                xe.SetAttribute("key", "HNCompanyName");
                xe.SetAttribute("value", PlugInContext.CompanyName);

                xe = (XmlElement)xnAppSettings.SelectSingleNode(string.Format("add[@key='{0}']", "HNLicenseMailDefinition"));
                if (xe == null)
                {
                    xe = xml.CreateElement("add");
                    xnAppSettings.AppendChild(xe);
                }
                xe.SetAttribute("key", "HNLicenseMailDefinition");
                // An Lcid of "de" gives HNLicenseMail-de.xml; any other value gives
                // HNLicenseMail-en.xml.
                xe.SetAttribute("value", Path.Combine(PlugInContext.DallemexFolder, string.Format("HNLicenseMail-{0}.xml", PlugInContext.Lcid == "de" ? "de" : "en")));

                xe = (XmlElement)xnAppSettings.SelectSingleNode(string.Format("add[@key='{0}']", "HNLicenseMailFrom"));
                if (xe == null)
                {
                    xe = xml.CreateElement("add");
                    xnAppSettings.AppendChild(xe);
                }
                xe.SetAttribute("key", "HNLicenseMailFrom");
                // Read from this setup program's own appSettings, not from the machine
                // configuration being edited.
                xe.SetAttribute("value", ConfigurationManager.AppSettings["LicenseMailFromAddress"]);

                xe = (XmlElement)xnAppSettings.SelectSingleNode(string.Format("add[@key='{0}']", "HNLicenseMailTo"));
                if (xe == null)
                {
                    xe = xml.CreateElement("add");
                    xnAppSettings.AppendChild(xe);
                }
                xe.SetAttribute("key", "HNLicenseMailTo");
                xe.SetAttribute("value", PlugInContext.SmtpEmailSendtoAddress);
 
                xe = (XmlElement)xnAppSettings.SelectSingleNode(string.Format("add[@key='{0}']", "HNLicenseSendReminderMailPublicationsToProcessSize"));
                if (xe == null)
                {
                    xe = xml.CreateElement("add");
                    xnAppSettings.AppendChild(xe);
                }
                xe.SetAttribute("key", "HNLicenseSendReminderMailPublicationsToProcessSize");
                xe.SetAttribute("value",ConfigurationManager.AppSettings["LicenseSendReminderMailPublicationsToProcessSize"]);
 
                // The pattern matches a processModel element at any depth, and only the first
                // match is changed.
                XmlElement xnPM = (XmlElement)xml.SelectSingleNode(".//processModel");
                if (xnPM != null)
                {
                    xnPM.SetAttribute("userName", "SYSTEM");
                }
                // Writes over machine.config, so the process needs write access to the framework
                // configuration folder.
                xml.Save(machineConfigFile);
            }
            catch (Exception ex)
            {
                // Any failure while loading, editing or saving is reported as one Exception. Only
                // the original message is kept.
                throw new Exception("Error occured while updating machine config file for DalleMex config file due to:" + Environment.NewLine + ex.Message);
            }
        }
    }

}
