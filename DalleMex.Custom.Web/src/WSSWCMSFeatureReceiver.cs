/*
 * On deactivation of a web-level feature, deletes the files the feature placed in the site by
 * reading its Elements.xml manifest from the server's Template\FEATURES folder and deleting each
 * File listed under a Module. FeatureDeactivating builds the manifest path and passes it, with the
 * web, to deleteFeatureFiles; the other three overrides do nothing. Any exception in either method
 * is discarded, so deactivation carries on.
 */
using System;
using System.IO;
using System.Xml;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.WebPartPages;

namespace DalleMex.Custom.Web
{
    class WSSWCMSFeatureReceiver : SPFeatureReceiver
    {
        public override void FeatureInstalled(SPFeatureReceiverProperties properties)
        {
            
        }

        public override void FeatureUninstalling(SPFeatureReceiverProperties properties)
        {
            
        }

        public override void FeatureActivated(SPFeatureReceiverProperties properties)
        {
            
        }

        public override void FeatureDeactivating(SPFeatureReceiverProperties properties)
        {
            try
            {
                // Parent is taken as the web the feature is active on; the using block disposes it
                // when cleanup ends.
                using (SPWeb spWeb = (SPWeb)properties.Feature.Parent)
                {
                    // The manifest folder is found by the definition's display name under the
                    // server's Template directory.
                    string elementsFile = String.Format(@"{0}\FEATURES\{1}\Elements.xml", SPUtility.GetGenericSetupPath(@"Template"),
                        properties.Definition.DisplayName);
                    deleteFeatureFiles(spWeb, elementsFile);
                }
            }
            catch { }
        }

        void deleteFeatureFiles(SPWeb spWeb, string elementsFile)
        {
            try
            {
                string elementsText = null;
                // These sharing flags let the manifest be read even while other processes hold it
                // open for writing or deletion.
                using (StreamReader reader = new StreamReader(new FileStream(elementsFile, FileMode.Open, FileAccess.Read,
                    FileShare.ReadWrite | FileShare.Delete)))
                {
                    elementsText = reader.ReadToEnd();
                }
                if (String.IsNullOrEmpty(elementsText))
                {
                    return;
                }
                // Removing the default namespace declaration lets the unprefixed XPath below match
                // Elements and Module.
                elementsText = elementsText.Replace(@" xmlns=""http://schemas.microsoft.com/sharepoint/""", "");
                XmlDocument elementsDoc = new XmlDocument();
                elementsDoc.LoadXml(elementsText);
                XmlNodeList moduleNodeList = elementsDoc.DocumentElement.SelectNodes(@"/Elements/Module");
                for (int i = 0, n = moduleNodeList.Count; i < n; i++)
                {
                    string moduleUrl = moduleNodeList[i].Attributes["Url"] == null ? "" : moduleNodeList[i].Attributes["Url"].Value;
                    XmlNodeList fileNodeList = moduleNodeList[i].SelectNodes(@"File");
                    for (int j = 0, m = fileNodeList.Count; j < m; j++)
                    {
                        string fileName = fileNodeList[j].Attributes["Name"] == null ? "" : fileNodeList[j].Attributes["Name"].Value;
                        if (!String.IsNullOrEmpty(fileName))
                        {
                            // With Url "Pages" and Name "a.aspx", the file at "Pages/a.aspx" is
                            // deleted; with no Url, the name is deleted from the web's root file
                            // collection.
                            if (!string.IsNullOrEmpty(moduleUrl))
                            {
                                spWeb.GetFile(String.Format("{0}/{1}", moduleUrl, fileName)).Delete();
                            }
                            else
                            {
                                spWeb.Files.Delete(fileName);
                            }
                        }
                    }
                }
            }
            catch { }
        }
    }
}
