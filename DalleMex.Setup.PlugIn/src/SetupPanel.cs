/*
 * Base user control for a setup page: it hosts an inner panel that fills it, remembers the plug-in
 * configuration it shows, and offers virtual hooks for subclasses to override.
 */
using System;
using System.Windows.Forms;

namespace DalleMex.Setup.PlugIn
{
  public class SetupPanel : UserControl
  {
    protected Panel setupPanel;
    /// <summary>
    /// The default id is a random hex string; it is replaced by the configuration Id once
    /// InitializeSettings receives a non-null configuration.
    /// </summary>
    protected string plugInId = Guid.NewGuid().GetHashCode().ToString("x");
    protected PlugInConfiguration plugInConfiguration;

    public string PlugInId
    {
      get { return plugInId; }
    }

    public SetupPanel()
    {
      this.Margin = new Padding(3);
      this.Width = 608;
      this.Height = 393;
      this.BackColor = System.Drawing.Color.Azure;
      this.setupPanel = new Panel();
      this.Controls.Add(this.setupPanel);
      this.setupPanel.Dock = DockStyle.Fill;
    }

    public virtual void InitializeSettings(PlugInConfiguration plugInConfiguration)
    {
      // Stored before the null check, so passing null clears the configuration and HelpUrl then
      // returns null, while the id keeps its previous value.
      this.plugInConfiguration = plugInConfiguration;
      if (this.plugInConfiguration == null) return;
      this.plugInId = plugInConfiguration.Id;
    }

    public virtual bool HasContent()
    {
      return true;
    }

    public virtual void OpenPanel()
    {
    }

    public virtual void ClosePanel()
    {
    }

    public virtual bool ValidateSettings()
    {
      return true;
    }

    public virtual string HelpUrl
    {
      get
      {
        if (plugInConfiguration != null)
        {
          return plugInConfiguration.HelpUrl;
        }
        else
        {
          return null;
        }
      }
    }
  }
}
