using System.Collections;
using System.Collections.Specialized;
using System.IO;
using System.Xml;

namespace DalleMex.Setup.PlugIn
{
  /// <summary>
  /// A flat list in which each group is followed by its entries. Groups are skipped by every
  /// install or remove selection.
  /// </summary>
  public class PlugInConfigurationCollection : CollectionBase
  {
    private bool completeRemoveRequested;

    /// <summary>
    /// Indicates if a complete remove is requested - default is false
    /// </summary>
    public bool CompleteRemoveRequested
    {
      get { return this.completeRemoveRequested; }
      set { this.completeRemoveRequested = value; }
    }

    /// <summary>
    /// Get a collection of all defined requirements
    /// </summary>
    /// <returns>The collection of all defined requirements</returns>
    public StringCollection AllRequirements
    {
      get
      {
        string aPlugInRequirement;
        StringCollection requirements = new StringCollection();
        // Global requirements come first, then each plug-in's own, in order. Later duplicates are
        // dropped by a case-sensitive match.
        for(int i = 0, iCount = PlugInContext.GlobalRequirements.Count; i < iCount; i++)
        {
          aPlugInRequirement = PlugInContext.GlobalRequirements[i];
          if(!requirements.Contains(aPlugInRequirement))
          {
            requirements.Add(aPlugInRequirement);
          }
        }

        foreach(PlugInConfiguration aPlugIn in this.List)
        {
          for(int j = 0, jCount = aPlugIn.Requirements.Count; j < jCount; j++)
          {
            aPlugInRequirement = aPlugIn.Requirements[j];
            if(!requirements.Contains(aPlugInRequirement))
            {
              requirements.Add(aPlugInRequirement);
            }
          }
        }

        return requirements;

      }
    }

    /// <summary>
    /// Get a collection of the required requirements
    /// </summary>
    /// <returns>The collection of all required requirements</returns>
    public StringCollection RequiredRequirements
    {
      get
      {
        string aPlugInRequirement;
        StringCollection requirements = new StringCollection();
        // Only required plug-ins contribute here, and global requirements are not included.
        for(int i = 0, iCount = this.Count; i < iCount; i++)
        {
          PlugInConfiguration aPlugIn = (PlugInConfiguration)this.List[i];
          if(aPlugIn.IsRequired)
          {
            for(int j = 0, jCount = aPlugIn.Requirements.Count; j < jCount; j++)
            {
              aPlugInRequirement = aPlugIn.Requirements[j];
              if(!requirements.Contains(aPlugInRequirement))
              {
                requirements.Add(aPlugInRequirement);
              }
            }
          }
        }

        return requirements;
      }
    }

    /// <summary>
    /// Gets the item at the specified index.
    /// </summary>
    public PlugInConfiguration this[int index]
    {
      get { return (PlugInConfiguration)this.List[index]; }
    }

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="empty">Create an emtpy collection</param>
    public PlugInConfigurationCollection(bool empty)
    {
      // Passing true yields an empty list without reading the file; the derived subsets below use
      // this.
      if(empty) return;
      XmlDocument plugInsDocument = new XmlDocument();
      // With no resolver, DTDs and external entities referenced by the file are not fetched.
      plugInsDocument.XmlResolver = null;
      string fileName = Path.Combine(PlugInContext.InstallModeFolder, "plugins.xml");
      // A missing plugins.xml leaves the collection empty rather than failing.
      if (!File.Exists(fileName)) return;
      // The file can be read while another process holds it open for writing or deletion.
      using (StreamReader s = new StreamReader(new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete)))
      {
        plugInsDocument.LoadXml(s.ReadToEnd());
      }

      // Only entries inside a group are read. A group is flagged HasRequiredEntries when any of
      // its entries is required.
      XmlNodeList groups = plugInsDocument.SelectNodes("/installation/group");
      for (int i = 0, count=groups.Count; i < count; i++)
      {
        PlugInConfiguration aGroupPlugIn = new PlugInConfiguration(groups[i]);
        this.List.Add(aGroupPlugIn);
        XmlNodeList entries = groups[i].SelectNodes("entry");
        for (int j = 0, jCount=entries.Count; j < jCount; j++)
        {
          PlugInConfiguration aEntryPlugIn = new PlugInConfiguration(entries[j]);
          if (aEntryPlugIn.IsRequired)
          {
            aGroupPlugIn.HasRequiredEntries = true;
          }
          this.List.Add(aEntryPlugIn);
        }
      }
    }

    /// <summary>
    /// Get a collection of all installable plug-ins
    /// </summary>
    public PlugInConfigurationCollection InstallablePlugIns
    {
      get
      {
        PlugInConfigurationCollection installablePlugIns = new PlugInConfigurationCollection(true);
        foreach(PlugInConfiguration aPlugIn in this.List)
        {
          if((!aPlugIn.IsGroup) && (!aPlugIn.IsInstalled))
          {
            installablePlugIns.Add(aPlugIn);
          }
        }

        return installablePlugIns;
      }
    }

    /// <summary>
    /// Get a collection of all defaults of installable plug-ins - used in PreCheckPanel
    /// </summary>
    public PlugInConfigurationCollection PreCheckedPlugInsToInstall
    {
      get
      {
        PlugInConfigurationCollection preCheckedPlugInsToInstall = new PlugInConfigurationCollection(true);
        // When remove-all is requested, nothing is preselected.
        if(PlugInContext.IsRemoveAllRequested)
        {
          return preCheckedPlugInsToInstall;
        }

        foreach(PlugInConfiguration aPlugIn in this.List)
        {
          if((!aPlugIn.IsGroup) && (!aPlugIn.IsInstalled))
          {
            // Required entries are preselected even when they are not default-checked.
            if(aPlugIn.IsRequired || aPlugIn.IsDefaultChecked)
            {
              preCheckedPlugInsToInstall.Add(aPlugIn);
            }
          }
        }

        return preCheckedPlugInsToInstall;
      }
    }

    /// <summary>
    /// Get a collection of all plug-ins that shall be installed from user selection
    /// </summary>
    public PlugInConfigurationCollection PlugInsToInstall
    {
      get
      {
        PlugInConfigurationCollection plugInsToInstall = new PlugInConfigurationCollection(true);
        if(PlugInContext.IsRemoveAllRequested)
        {
          return plugInsToInstall;
        }

        foreach(PlugInConfiguration aPlugIn in this.List)
        {
          if((!aPlugIn.IsGroup) && (!aPlugIn.IsInstalled) && aPlugIn.IsChecked)
          {
            plugInsToInstall.Add(aPlugIn);
          }
        }

        return plugInsToInstall;
      }
    }

    /// <summary>
    /// Get a collection of all plug-ins that shall be removed from user selection
    /// </summary>
    public PlugInConfigurationCollection PlugInsToRemove
    {
      get
      {
        PlugInConfigurationCollection plugInsToRemove = new PlugInConfigurationCollection(true);

        foreach(PlugInConfiguration aPlugIn in this.List)
        {
          if(!aPlugIn.IsGroup)
          {
            // Under remove-all, every installed entry is removed, whatever its check state.
            if (PlugInContext.IsRemoveAllRequested)
            {
              if (aPlugIn.IsInstalled) plugInsToRemove.Add(aPlugIn);
            }
            else if ((aPlugIn.IsInstalled) && (!aPlugIn.IsChecked))
            {
              plugInsToRemove.Add(aPlugIn);
            }
          }
        }

        return plugInsToRemove;
      }
    }

    /// <summary>
    /// Get a collection of all plug-ins that shall be installed or removed from user selection
    /// </summary>
    public PlugInConfigurationCollection PlugInsToInstallOrRemove
    {
      get
      {
        PlugInConfigurationCollection plugInsToChange = new PlugInConfigurationCollection(true);

        // Get PlugIns to be uninstalled
        foreach (PlugInConfiguration aPlugIn in this.List)
        {
          // Removals are listed before installs. Under remove-all, an installed entry of any
          // version counts, so this can include entries that PlugInsToRemove leaves out.
          if (!aPlugIn.IsGroup)
          {
            if (PlugInContext.IsRemoveAllRequested)
            {
              if (aPlugIn.IsInstalledIgnoreVersion) plugInsToChange.Add(aPlugIn);
            }
            else if ((aPlugIn.IsInstalled) && (!aPlugIn.IsChecked))
            {
              plugInsToChange.Add(aPlugIn);
            }
          }
        }

        // Get PlugIns to be installed
        foreach (PlugInConfiguration aPlugIn in this.List)
        {
          // Under remove-all, nothing is added for installation.
          if ((!aPlugIn.IsGroup) && (!PlugInContext.IsRemoveAllRequested) && (!aPlugIn.IsInstalled) && aPlugIn.IsChecked)
          {
            plugInsToChange.Add(aPlugIn);
          }
        }

        return plugInsToChange;
      }
    }

    /// <summary>
    /// Indicates if there are any installable plug-ins in the collection
    /// </summary>
    public bool HasInstallablePlugIns
    {
      get
      {
        foreach (PlugInConfiguration aPlugIn in this.List)
        {
          if(!aPlugIn.IsGroup && !aPlugIn.IsInstalled) return true;
        }

        return false;
      }
    }

    /// <summary>
    /// Indicates if there are any installed plug-ins in the collection
    /// </summary>
    public bool HasInstalledPlugIns
    {
      get
      {
        foreach (PlugInConfiguration aPlugIn in this.List)
        {
          if (!aPlugIn.IsGroup && aPlugIn.IsInstalled) return true;
        }

        return false;
      }
    }

    /// <summary>
    /// Indicates if there are any removable plug-ins in the collection
    /// </summary>
    public bool HasRemovablePlugIns
    {
      get
      {
        foreach (PlugInConfiguration aPlugIn in this.List)
        {
          // Installed entries whose state is EntryInstallRequired are not counted as removable.
          if (!aPlugIn.IsGroup && aPlugIn.IsInstalled) if (aPlugIn.SetupState != SetupStates.EntryInstallRequired) return true;
        }

        return false;
      }
    }

    /// <summary>
    /// Gets the required amount of disk space (in Bytes) for the selected plug-ins
    /// </summary>
    public long RequiredSize
    {
      get
      {
        long requiredTotalSize = 0;
        foreach(PlugInConfiguration aPlugIn in this.List)
        {
          if(!aPlugIn.IsGroup)
          {
            // This sums entries marked for install, e.g. two entries of 1,000 and 500 bytes give
            // 1,500.
            if((aPlugIn.SetupState == SetupStates.EntryInstall)
               ||(aPlugIn.SetupState == SetupStates.EntryInstallRequired))
            {
              requiredTotalSize += aPlugIn.RequiredSize;
            }
          }
        }

        return requiredTotalSize;
      }
    }

    /// <summary>
    /// Returns a pointer to the list of installed services
    /// </summary>
    public ServiceInfoCollection Services
    {
      get
      {
        ServiceInfoCollection services = new ServiceInfoCollection();
        // Services of every item, groups included, are collected in list order without removing
        // duplicates.
        for(int i = 0, iCount = this.List.Count; i < iCount; i++)
        {
          PlugInConfiguration aPlugIn = (PlugInConfiguration)this.List[i];
          for(int j = 0, jCount = aPlugIn.Services.Count; j < jCount; j++)
          {
            services.Add(aPlugIn.Services[j]);
          }
        }

        return services;
      }
    }

    /// <summary>
    /// Adds a PlugInConfiguration instance to this collection
    /// </summary>
    /// <param name="plugIn">the PlugInConfiguration to add</param>
    public void Add(PlugInConfiguration plugIn)
    {
      // The item is appended as given, with no null or duplicate check.
      this.List.Add(plugIn);
    }
  }
}
