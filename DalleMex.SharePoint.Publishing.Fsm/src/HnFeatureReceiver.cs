/*
 * Manages web.config entries for the farm's content web service through
 * SPWebService.ContentService.WebConfigModifications, running under elevated privileges. One
 * helper records a connectionStrings element and an HNMI connection string built from the feature
 * property HNFsmFeatureConnection. The other removes every modification whose Owner is
 * "HNFsmFeature". Both call Update to save the collection before ApplyWebConfigModifications
 * writes it out. The shared owner string links the added records to the removal pass, so both
 * helpers must use the same value.
 */
using System;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;

namespace DalleMex.SharePoint.Publishing.Fsm
{
	public class HnFeatureReceiver : SPFeatureReceiver
	{
		private const string traceCategory = "FeatureReceiver";

		private const string featureName = "HNFsmEventReceiver";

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
		}

		/// <summary>
		/// Builds a modification with Sequence fixed at 0. As the SPWebConfigModification
		/// constructor takes them, modificationName is the XPath that identifies the node and
		/// modificationXPath is the parent path it lives under.
		/// </summary>
		private SPWebConfigModification createModification(string modificationName, string modificationXPath, string modificationValue, string modificationOwner, SPWebConfigModification.SPWebConfigModificationType modificationType)
		{
			SPWebConfigModification modification = new SPWebConfigModification(modificationName, modificationXPath);
			modification.Owner = modificationOwner;
			modification.Sequence = 0;
			modification.Type = modificationType;
			modification.Value = modificationValue;
			return modification;
		}


        /// <summary>
        /// Leaves modifications of other owners in place, and saves and applies the shortened list
        /// afterwards.
        /// </summary>
        private void RemoveWebConfigEntries(SPFeatureReceiverProperties properties)
        {
            SPSecurity.RunWithElevatedPrivileges(delegate()
            {
                if (properties.Feature != null)
                {
                    LogInfo("RemoveWebConfigEntries - propertiesFeature in NOT NULL");
                }
                else
                {
                    LogInfo("RemoveWebConfigEntries - propertiesFeature is NULL");
                }
                LogInfo("(SPWebService.ContentService.WebConfigModifications.Count = " + SPWebService.ContentService.WebConfigModifications.Count);
                // With an empty collection nothing is saved or applied.
                if (SPWebService.ContentService.WebConfigModifications.Count > 0)
                {
                    // Each removal shifts the rest down, so the index is stepped back to read the
                    // same slot again until the end of the list.
                    for (Int32 index = 0; index < SPWebService.ContentService.WebConfigModifications.Count; index++)
                    {
                        SPWebConfigModification modification = SPWebService.ContentService.WebConfigModifications[index];
                        // Only the modifications this feature owns are removed.
                        if (modification.Owner != "HNFsmFeature")
                        {
                            continue;
                        }
                        SPWebService.ContentService.WebConfigModifications.Remove(modification);
                        LogInfo("[" + modification.Name + "] removed");
                        index--;
                    }
                    // Update stores the changed collection in the farm configuration before
                    // ApplyWebConfigModifications writes it to the web.config files.
                    SPWebService.ContentService.Update();
                    SPWebService.ContentService.ApplyWebConfigModifications();
                    LogInfo("ApplyWebConfigModifications() executed");
                }
            });
        }

        /// <summary>
        /// Records two EnsureChildNode modifications owned by "HNFsmFeature", a connectionStrings
        /// element under configuration and then an add element named HNMI inside it, and applies
        /// them.
        /// </summary>
        private void AddWebConfigEntries(SPFeatureReceiverProperties properties)
        {
            SPSecurity.RunWithElevatedPrivileges(delegate()
            {
				// Stays empty when no feature is given, so the HNMI entry is still written, but
				// with an empty connectionString attribute.
				string HNMIConnString = "";
                if (properties.Feature!=null)
                {
					HNMIConnString = properties.Feature.Properties["HNFsmFeatureConnection"].Value;
                }
                else
                {
                    LogError("properties.FeatureIS NULL");
                }
                SPWebConfigModification configMod = new SPWebConfigModification();

                configMod.Path = "configuration";
                configMod.Name = "connectionStrings";
                configMod.Value = "<connectionStrings/>";
                configMod.Type = SPWebConfigModification.SPWebConfigModificationType.EnsureChildNode;
                configMod.Owner = "HNFsmFeature";
                if (!SPWebService.ContentService.WebConfigModifications.Contains(configMod))
                {
                    SPWebService.ContentService.WebConfigModifications.Add(configMod);
                    SPWebService.ContentService.Update();
                    LogInfo("connectionStrings created");
                }

                LogInfo("starting  HNMI");

                configMod = null;

                // The name is the XPath of the add element within configuration/connectionStrings
                // and the path is its parent, so the record targets the node called HNMI.
                configMod = new SPWebConfigModification("add[@name='HNMI']", "configuration/connectionStrings");

                configMod.Path = "configuration/connectionStrings";
                configMod.Sequence = 0;
                // Example: a property value Server=db1;Database=Index gives <add name='HNMI'
                // connectionString='Server=db1;Database=Index'
                // providerName='System.Data.SqlClient'/>.
                configMod.Value = "<add name='HNMI' connectionString='" + HNMIConnString + "' providerName='System.Data.SqlClient'/>";
                configMod.Type = SPWebConfigModification.SPWebConfigModificationType.EnsureChildNode;
                configMod.Owner = "HNFsmFeature";

                SPWebService.ContentService.WebConfigModifications.Add(configMod);

                // Saving first makes the HNMI record part of the collection that is then written
                // out, alongside the connectionStrings record added earlier or already present.
                SPWebService.ContentService.Update();
                SPWebService.ContentService.ApplyWebConfigModifications();
                LogInfo("connectionString HNMI created");
            });
        }

        private void LogInfo(string message)
		{
		}

		private void LogError(string message)
		{
		}
		}
}
