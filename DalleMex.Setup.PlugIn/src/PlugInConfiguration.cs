/*
 * Builds the configuration of one selection-tree node from an XML element, which is either a group
 * or an entry. For a group it reads only the id and the localized title and description, then
 * returns. For an entry it also reads optional attributes, loads a plug-in class from an assembly
 * in the setup folder through reflection, links that plug-in back to this object, and collects the
 * param, requirement and service child elements. SetupState is raised to an install state only
 * when the loaded plug-in reports itself installed, and IsChecked is derived from that state.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Reflection;
using System.Xml;

namespace DalleMex.Setup.PlugIn
{
    public class PlugInConfiguration
    {
        /// <summary>
        /// Keeps the enum's default value unless the constructor finds an installed plug-in; other
        /// code changes it through the SetupState setter.
        /// </summary>
        private SetupStates setupState;

        private string setupTag;

        private bool hasRequiredEntries;
        /// <summary>
        /// The constructor always overwrites this from the element's local name, so the initial
        /// true is never observed.
        /// </summary>
        private bool isGroup = true;
        private string id;
        private string title;
        private string description;
        private bool isRequired;
        /// <summary>
        /// Stays true for groups and for entries without a defaultChecked attribute; any attribute
        /// value other than "yes" (case-insensitive) gives false, e.g. "No" or "true".
        /// </summary>
        private bool isDefaultChecked = true;
        private PlugInBase plugIn;
        private string helpUrl = @"";
        /// <summary>
        /// Groups keep this empty string; entries end up with the attribute value, or "1.0" when
        /// the attribute is missing or empty.
        /// </summary>
        private string version = @"";
        /// <summary>
        /// Stays 0 when the attribute is missing or is not a valid long.
        /// </summary>
        private long requiredSize;
        private NameValueCollection parameters;
        private StringCollection requirements;
        private ServiceInfoCollection services;
        private string installationMessage;

        /// <summary>
        /// Gets or sets the state of the setup.
        /// </summary>
        /// <value>The state of the setup.</value>
        public SetupStates SetupState
        {
            get
            {
                return (setupState);
            }
            set
            {
                setupState = value;
            }
        }

        /// <summary>
        /// Gets or sets the setup tag.
        /// </summary>
        /// <value>The setup tag.</value>
        public string SetupTag
        {
            get
            {
                return (setupTag);
            }
            set
            {
                setupTag = value;
            }
        }

        public bool IsGroup
        {
            get
            {
                return (isGroup);
            }
        }

        public bool HasRequiredEntries
        {
            get
            {
                return (hasRequiredEntries);
            }
            set
            {
                hasRequiredEntries = true;
            }
        }

        public string Id
        {
            get
            {
                return (id);
            }
        }

        public string Title
        {
            get
            {
                return (title);
            }
        }

        public string Description
        {
            get
            {
                return (description);
            }
        }

        public bool IsRequired
        {
            get
            {
                return (isRequired);
            }
        }

        public bool IsDefaultChecked
        {
            get { return (isDefaultChecked); }
        }

        public PlugInBase PlugIn
        {
            get
            {
                return (plugIn);
            }
        }

        public string HelpUrl
        {
            get
            {
                return (helpUrl);
            }
        }

        public string Version
        {
            get
            {
                return (version);
            }
        }

        public long RequiredSize
        {
            get
            {
                return (requiredSize);
            }
        }

        /// <summary>
        /// False when no plug-in was loaded, which covers groups and entries whose type failed to
        /// load; otherwise the plug-in decides.
        /// </summary>
        public bool IsInstalled
        {
            get
            {
                if (plugIn == null)
                {
                    return (false);
                }
                return (plugIn.IsInstalled);
            }
        }

        /// <summary>
        /// Same null rule as IsInstalled, but asks the plug-in's version-insensitive check.
        /// </summary>
        public bool IsInstalledIgnoreVersion
        {
            get
            {
                if (plugIn == null)
                {
                    return (false);
                }
                return (plugIn.IsInstalledIgnoreVersion);
            }
        }

        /// <summary>
        /// Only the two install states count as checked; the remove states and every other state
        /// give false.
        /// </summary>
        public bool IsChecked
        {
            get
            {
                switch (setupState)
                {
                    case SetupStates.EntryInstall:
                    case SetupStates.EntryInstallRequired:
                        return (true);
                    case SetupStates.EntryRemove:
                    case SetupStates.EntryRemoveFixed:
                        return (false);
                }
                return (false);
            }
        }

        public NameValueCollection Parameters
        {
            get
            {
                return (parameters);
            }
        }

        public StringCollection Requirements
        {
            get
            {
                return (requirements);
            }
        }

        public ServiceInfoCollection Services
        {
            get
            {
                return (services);
            }
        }

        public string InstallationMessage
        {
            get
            {
                return (installationMessage);
            }
            set
            {
                installationMessage = value;
            }
        }

        /// <summary>
        /// The element must carry an "id" attribute, and entries also a "type" attribute; a missing
        /// one makes the Value access throw NullReferenceException outside any try block. Groups
        /// return before type loading, so their plug-in stays null and their collections stay
        /// empty.
        /// </summary>
        public PlugInConfiguration(XmlNode node)
        {
            isGroup = (node.LocalName == @"group");
            id = node.Attributes["id"].Value;
            parameters = new NameValueCollection();
            requirements = new StringCollection();
            services = new ServiceInfoCollection();
            if (isGroup)
            {
                // The resource key is the prefix with the id appended, e.g. id "core" gives
                // "selection_tree_group_title_core".
                title = Locales.GetText(string.Concat(@"selection_tree_group_title_", id));
                description = Locales.GetText(string.Concat(@"selection_tree_group_description_", id));
                return;
            }
            else
            {
                title = Locales.GetText(string.Concat(@"selection_tree_entry_title_", id));
                description = Locales.GetText(string.Concat(@"selection_tree_entry_description_", id));
                if (node.Attributes["usage"] != null)
                {
                    // ToLower makes the test case-insensitive: "Required" and "REQUIRED" both mark
                    // the entry as required, and any other value leaves it optional.
                    isRequired = (node.Attributes["usage"].Value.ToLower() == @"required");
                }
                if (node.Attributes["defaultChecked"] != null)
                {
                    isDefaultChecked = (node.Attributes["defaultChecked"].Value.ToLower() == @"yes");
                }
                if (node.Attributes["help"] != null)
                {
                    helpUrl = node.Attributes["help"].Value;
                }
                if (node.Attributes["version"] != null)
                {
                    version = node.Attributes["version"].Value;
                }
                if (string.IsNullOrEmpty(version))
                {
                    version = @"1.0";
                }
                if (node.Attributes["requiredSize"] != null)
                {
                    // A non-numeric or overflowing value is ignored, so requiredSize stays 0.
                    try
                    {
                        requiredSize = long.Parse(node.Attributes["requiredSize"].Value);
                    }
                    catch
                    {
                    }
                }
            }
            // The type attribute has the form "ClassName, AssemblyFile". For "My.Plug, My.dll" the
            // class is "My.Plug" and "My.dll" is loaded from PlugInContext.SetupFolder. Without a
            // comma, IndexOf returns -1, Substring(0, -1) throws, and the catch below logs it.
            string typeName = node.Attributes["type"].Value;
            string typeClass = null;
            string assemblyFile = null;
            Assembly assembly = default(Assembly);
            try
            {
                typeClass = typeName.Substring(0, typeName.IndexOf(@",")).Trim();
                assemblyFile = typeName.Substring(typeName.IndexOf(@",") + 1).Trim();
                assembly = Assembly.LoadFrom(Path.Combine(PlugInContext.SetupFolder, assemblyFile));
                // The type name is matched ignoring case. If it is not found, CreateInstance
                // returns null and the next line throws NullReferenceException. If the object is
                // not a PlugInBase, the cast throws. Either way the exception is caught and plugIn
                // stays null.
                plugIn = (PlugInBase)assembly.CreateInstance(typeClass,
                    true, BindingFlags.CreateInstance, null,
                    null, null, null);
                plugIn.Configuration = this;
            }
            catch (Exception ex)
            {
                // typeClass is still null here when the comma split failed, so the log entry can
                // lack a class name.
                PlugInLogger.Add("plugInConfiguration_LoadType_failure_Exception",
                    typeClass, ex.Message);
            }
            // Entries that are not installed keep the default state; installed ones start as
            // EntryInstallRequired when required, otherwise EntryInstall.
            if (plugIn != null)
            {
                if (plugIn.IsInstalled)
                {
                    setupState = ((isRequired) ? (SetupStates.EntryInstallRequired) : (SetupStates.EntryInstall));
                }
            }
            // Each param child adds its name attribute mapped to its InnerXml, which is raw markup
            // rather than decoded text. A repeated name is appended to the same key by
            // NameValueCollection rather than replacing it.
            XmlNodeList parameterNodes = node.SelectNodes("param");
            for (int parameterIndex = 0, parameterCount = parameterNodes.Count
                ; parameterIndex < parameterCount; parameterIndex++)
            {
                parameters.Add(parameterNodes[parameterIndex].Attributes["name"].Value,
                    parameterNodes[parameterIndex].InnerXml);
            }
            requirements = new StringCollection();
            XmlNodeList requirementNodes = node.SelectNodes("requirement");
            string requirementName;
            for (int requirementIndex = 0, requirementCount = requirementNodes.Count
                ; requirementIndex < requirementCount; requirementIndex++)
            {
                requirementName = requirementNodes[requirementIndex].Attributes["name"].Value;
                // Empty names are skipped and repeated names are kept once, in order of first
                // appearance.
                if (!string.IsNullOrEmpty(requirementName))
                {
                    if (!requirements.Contains(requirementName))
                    {
                        requirements.Add(requirementName);
                    }
                }
            }
            // Each service child becomes a ServiceInfo, kept in document order.
            XmlNodeList serviceNodes = node.SelectNodes("service");
            for (int serviceIndex = 0, serviceCount = serviceNodes.Count
                ; serviceIndex < serviceCount; serviceIndex++)
            {
                services.Add(new ServiceInfo(serviceNodes[serviceIndex]));
            }
        }
    }
}
