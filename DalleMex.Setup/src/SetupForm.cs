/*
 * Runs a Windows Forms setup wizard that shows one panel at a time inside setupPanelContainer and
 * steps through an ordered SetupPanelCollection using the Previous, Next, Continue and Change
 * buttons. At startup it reads registry state through PlugInContext, then shows a mode choice, an
 * intro panel, or a panel for an unfinished earlier install. Once the full list is built, it ends
 * with a progress panel at Count-2 and a finish panel at Count-1. setupPanelDisplayIndex is the
 * shared cursor that every handler reads and moves. On exit the form may post feedback, patch the
 * installed config, start services and append the log to install.log.
 */
namespace DalleMex.Setup {
    using System;
    using System.IO;
    using System.Web;
    using System.Web.Services;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Drawing;
    using System.Reflection;
    using System.Runtime.InteropServices;
    using System.Configuration;
    using System.Windows.Forms;
    using DalleMex.Setup.Controls;
    using DalleMex.Setup.PlugIn;
    using DalleMex.Setup.PlugIn.Utilities;

    /// <summary>
    /// Main window of the wizard. The designer places several buttons on the same spot, so the
    /// navigation handlers must keep exactly one button of each overlapping pair visible.
    /// </summary>
    public class SetupForm : System.Windows.Forms.Form
    {
        private System.Windows.Forms.Panel buttonPanel;
        private System.Windows.Forms.PictureBox helpPictureBox;
        private System.Windows.Forms.Button continueButton;
        private System.Windows.Forms.Button cancelButton;
        private System.Windows.Forms.Button nextButton;
        private System.Windows.Forms.Button previousButton;
        private System.Windows.Forms.Panel setupPanelContainer;
        private System.Windows.Forms.CheckBox consoleCheckBox;
        private System.Windows.Forms.Button finishButton;
        private System.Windows.Forms.Button changeButton;
        private System.Windows.Forms.CheckBox startServicesCheckBox;
        private System.Windows.Forms.Button sendAndExitButton;
        private System.Windows.Forms.Button exitWithoutSendingButton;

        /// <summary>
        /// Returns the window handle as an int. Zero means no top-level window has that title, and
        /// the help methods test for exactly that value.
        /// </summary>
        [DllImport("User32.dll")]
        public static extern int FindWindow(string lpClassName, string lpWindowName);

        [DllImport("user32.dll")]
        static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int X, int Y, int cx, int cy, uint uFlags);

        [DllImport("user32.dll")]
        static extern bool SetForegroundWindow(IntPtr hWnd);

        /// <summary>
        /// Starts the message loop on a single-threaded apartment thread, which Windows Forms
        /// requires for its dialogs and shell calls.
        /// </summary>
        [STAThread]
        static void Main(string[] args) {
            Application.Run(new SetupForm());
        }

        /// <summary>
        /// Ordered wizard panels. Index 0 is the intro panel. After loadSetupPanelList runs, the
        /// layout is Selection (1), Location (2), UserInfo (3), Sql (4), Services (5), then any
        /// plug-in panels, then Progress and Finish as the last two.
        /// </summary>
        private SetupPanelCollection setupPanels = null;
        /// <summary>
        /// Stays null when the product is already installed. loadIntroPanel uses that null check to
        /// decide whether to take the install folder from the selected mode.
        /// </summary>
        private ModePanel modePanel = null;
        private FinishPreviousVersionPanel finishPreviousVersionPanel = null;
        /// <summary>
        /// Cursor into setupPanels. It stays at -1 while only the mode panel or the
        /// previous-version panel is shown. continueButton_Click treats -1 as "load the intro panel
        /// next".
        /// </summary>
        private int setupPanelDisplayIndex = -1;
        private ConsoleLogger consoleLogger = null;
        private bool displayHelp = false;
        private string helpUrl = "";
        private string helpFile = "";
        /// <summary>
        /// Localized title of the help window. It is read lazily from Locales the first time a help
        /// lookup needs it, then reused.
        /// </summary>
        private string helpWindowTitle = "";
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Builds the form, localizes every button label, then picks the first screen from the
        /// registry-only context. No panel list exists until loadIntroPanel runs.
        /// </summary>
        public SetupForm() {
            InitializeComponent();

            this.Text = Locales.GetText("windowtitle", "DalleMex Setup");

            previousButton.Text = Locales.GetText("buttonlabel_Previous", "Previous");
            previousButton.Visible = false;
            changeButton.Text = Locales.GetText("buttonlabel_Change", "Change");
            changeButton.Visible = false;
            nextButton.Text = Locales.GetText("buttonlabel_Next", "Next");
            nextButton.Visible = false;
            continueButton.Text = Locales.GetText("buttonlabel_Continue", "Continue");
            continueButton.Visible = true;
            cancelButton.Text = Locales.GetText("buttonlabel_Cancel", "Cancel");
            cancelButton.Visible = true;
            finishButton.Text = Locales.GetText("buttonlabel_Finish", "Finish");
            finishButton.Visible = false;

            sendAndExitButton.Text = Locales.GetText("buttonlabel_ExitWithSend", "SEND AND EXIT");
            sendAndExitButton.Visible = false;
            exitWithoutSendingButton.Text = Locales.GetText("buttonlabel_ExitWithoutSend", "EXIT WITHOUT SENDING");
            exitWithoutSendingButton.Visible = false;

            startServicesCheckBox.Text = Locales.GetText("checkBoxlabel_StartServices", "Start services");
            startServicesCheckBox.Visible = false;
            startServicesCheckBox.Enabled = false;

            consoleCheckBox.Text = Locales.GetText("console_checkbox_label");
            consoleCheckBox.Visible = false;

            // Only registry data is loaded here. The full PlugInContext.Load happens in
            // loadIntroPanel, after the install mode folder is known.
            PlugInContext.LoadRegistryOnly();

            if (PlugInContext.IsDalleMexInstalled)
            {
                // An installed product with a recorded mode folder goes straight to the intro.
                // Without a recorded folder, the previous-version panel is shown and Continue is
                // hidden, so the only way out is Cancel.
                if (!string.IsNullOrEmpty(PlugInContext.InstallModeFolder))
                {
                    loadIntroPanel();
                }
                else
                {
                    finishPreviousVersionPanel = new FinishPreviousVersionPanel();
                    setupPanelContainer.Controls.Clear();
                    setupPanelContainer.Controls.Add(finishPreviousVersionPanel);
                    continueButton.Visible = false;
                }
            }
            else
            {
                modePanel = new ModePanel();
                // With a single install mode there is nothing to choose, so the mode panel is
                // skipped. loadIntroPanel still reads SelectedInstallMode from it to build the
                // folder path.
                if (modePanel.AllInstallModes.Count == 1)
                {
                    loadIntroPanel();
                }
                else
                {
                    setupPanelContainer.Controls.Clear();
                    setupPanelContainer.Controls.Add(modePanel);
                }
            }

            displayHelp = string.Equals("yes", ConfigurationManager.AppSettings["DisplayHelp"], StringComparison.CurrentCultureIgnoreCase);

            this.Location = new Point(80, 80);
        }

        /// <summary>
        /// Loads the full plug-in context for the chosen mode and builds the intro panel at index
        /// 0. It also resolves the help file and starts the help topic. The rest of the panels are
        /// appended either now (existing install) or later from onRequirementsSuccess (clean
        /// install).
        /// </summary>
        private void loadIntroPanel()
        {
            if (modePanel != null)
            {
                // The mode folder sits under the setup folder. For example, mode Standard gives
                // <SetupFolder>\PlugIns\Standard. When the product is installed, modePanel is null
                // and the folder from the registry is kept.
                PlugInContext.InstallModeFolder = Path.Combine(PlugInContext.SetupFolder, string.Format(@"PlugIns\{0}", modePanel.SelectedInstallMode));
            }
            PlugInContext.Load();
            // CachedUserInput is loaded after PlugInContext.Load and saved again in
            // SetupForm_FormClosing.
            CachedUserInput.Load();
            startServicesCheckBox.Enabled = PlugInContext.FinishStartServicesEnabled;

            setupPanels = new SetupPanelCollection();

            // On a clean install only the intro panel exists at first. Its requirement and license
            // events decide when the remaining panels are added and when Continue becomes usable.
            if (!PlugInContext.IsDalleMexInstalled)
            {
                IntroCleanPanel introCleanPanel = new IntroCleanPanel();

                introCleanPanel.Enabled = true;
                introCleanPanel.InitializeSettings(null);
                introCleanPanel.OnRequirementsSuccess += new EventHandler(onRequirementsSuccess);
                introCleanPanel.OnRequirementsFailure += new EventHandler(onRequirementsFailure);
                introCleanPanel.OnLicenseAccepted += new EventHandler(onLicenseAccepted);
                introCleanPanel.OnLicenseNotAccepted += new EventHandler(onLicenseNotAccepted);
                setupPanels.Add(introCleanPanel);

                // Continue stays disabled until onLicenseAccepted enables it.
                continueButton.Enabled = false;
            }
            else
            {
                IntroDirtyPanel introDirtyPanel = new IntroDirtyPanel();

                introDirtyPanel.Enabled = true;
                introDirtyPanel.InitializeSettings(null);

                setupPanels.Add(introDirtyPanel);

                continueButton.Enabled = true;

                // An existing install skips the requirements and license step, so the full panel
                // list is built immediately and Continue is enabled.
                loadSetupPanelList();
            }

            setupPanelDisplayIndex = 0;
            setupPanelContainer.Controls.Clear();
            setupPanelContainer.Controls.Add(setupPanels[setupPanelDisplayIndex]);
            setupPanels[setupPanelDisplayIndex].OpenPanel();

            // The localized help file is tried first, for example DalleMex_de.chm when the Lcid is
            // "de". DalleMex_en.chm is used if that file does not exist.
            helpFile = string.Format(@"{0}\DalleMex_{1}.chm", PlugInContext.InstallModeFolder, PlugInContext.Lcid);
            if (!File.Exists(helpFile))
                helpFile = string.Format(@"{0}\DalleMex_en.chm", PlugInContext.InstallModeFolder);
            // helpUrl is assigned directly rather than through changeHelpUrl. This records the
            // first topic even when no help window is open yet.
            helpUrl = setupPanels[setupPanelDisplayIndex].HelpUrl;
        }

        /// <summary>
        /// Appends every panel after the intro in a fixed order that other methods rely on by
        /// index: Selection at 1 and Services at 5, which updateSetupPanelList uses as its loop
        /// start, Progress at Count-2 and Finish at Count-1. Panels that only apply to a clean
        /// install are added but disabled when the product is already installed.
        /// </summary>
        private void loadSetupPanelList()
        {
            SetupPanel setupPanel = new SelectionPanel();

            setupPanel.Enabled = true;
            setupPanel.InitializeSettings(null);
            setupPanels.Add(setupPanel);

            setupPanel = new LocationPanel();
            setupPanel.Enabled = !PlugInContext.IsDalleMexInstalled;
            setupPanel.InitializeSettings(null);
            setupPanels.Add(setupPanel);

            setupPanel = new UserInfoPanel();
            setupPanel.Enabled = !PlugInContext.IsDalleMexInstalled;
            setupPanel.InitializeSettings(null);
            setupPanels.Add(setupPanel);

            setupPanel = new SqlPanel();
            // The SQL panel starts enabled only when SQL is not yet configured.
            // updateSetupPanelList re-decides this later based on what is being installed.
            setupPanel.Enabled = !PlugInContext.IsDalleMexSqlConfigured;
            setupPanel.InitializeSettings(null);
            setupPanels.Add(setupPanel);

            setupPanel = new ServicesPanel();
            setupPanel.InitializeSettings(null);
            setupPanels.Add(setupPanel);

            PlugInConfigurationCollection installablePlugIns = PlugInContext.PlugIns.InstallablePlugIns;
            bool IsDalleMexInstalled = PlugInContext.IsDalleMexInstalled;
            for (int i = 0; i < installablePlugIns.Count; i++)
            {
                // On an existing install, optional, non-group plug-ins that are not installed are
                // marked with SetupStates.Remove before their panels are added.
                if (IsDalleMexInstalled && !installablePlugIns[i].IsGroup && !installablePlugIns[i].IsRequired && !installablePlugIns[i].IsInstalled)
                    installablePlugIns[i].SetupState = SetupStates.Remove;
                // A plug-in contributes a panel only when its PlugIn.SetupPanel is non-null.
                // Plug-ins without one add nothing to the list.
                setupPanel = installablePlugIns[i].PlugIn.SetupPanel;
                if (setupPanel != null)
                {
                    setupPanel.InitializeSettings(installablePlugIns[i]);
                    setupPanels.Add(setupPanel);
                }
            }

            ProgressPanel progressPanel = new ProgressPanel();
            progressPanel.Enabled = true;
            progressPanel.InitializeSettings(null);
            // The progress panel reports completion through this event. invokeProgressFinish then
            // moves the cursor to the finish panel.
            progressPanel.OnProgressFinish += new EventHandler(onProgressFinish);
            setupPanels.Add(progressPanel);

            FinishPanel finishPanel = new FinishPanel();
            finishPanel.Enabled = true;
            // The finish panel shows feedback input only when the FeedbackUrl app setting is
            // non-empty. continueButton_Click applies the same test to choose which exit buttons
            // appear.
            finishPanel.FeedbackEnabled = !string.IsNullOrEmpty(ConfigurationManager.AppSettings["FeedbackUrl"]);
            finishPanel.InitializeSettings(null);
            setupPanels.Add(finishPanel);
        }

        private void onRequirementsSuccess(object sender, EventArgs e)
        {
            invokeRequirementsSuccess();
        }

        /// <summary>
        /// The requirements check can raise its event off the UI thread. In that case the method
        /// re-invokes itself through Invoke so the panel list is built on the UI thread.
        /// </summary>
        private void invokeRequirementsSuccess()
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new MethodInvoker(invokeRequirementsSuccess));
            }
            else
                loadSetupPanelList();
        }

        private void onRequirementsFailure(object sender, EventArgs e)
        {
            invokeRequirementsFailure();
        }

        /// <summary>
        /// Marshals to the UI thread the same way, then switches the help window to the
        /// requirements topic.
        /// </summary>
        private void invokeRequirementsFailure()
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new MethodInvoker(invokeRequirementsFailure));
            }
            else
                changeHelpUrl(PlugInContext.HelpRequirements);
        }

        private void onLicenseAccepted(object sender, EventArgs e)
        {
            continueButton.Enabled = true;
        }

        private void onLicenseNotAccepted(object sender, EventArgs e)
        {
            continueButton.Enabled = false;
        }

        private void onProgressFinish(object sender, EventArgs e)
        {
            invokeProgressFinish();
        }

        /// <summary>
        /// Runs on the UI thread after processing ends. It enables Continue, disables Cancel and
        /// advances the cursor from Progress (Count-2) to Finish (Count-1) without loading that
        /// panel. The next Continue click takes the Count-1 branch of continueButton_Click and
        /// shows it.
        /// </summary>
        private void invokeProgressFinish()
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new MethodInvoker(invokeProgressFinish));
            }
            else
            {
                previousButton.Visible = false;
                nextButton.Visible = false;
                continueButton.Enabled = true;
                cancelButton.Enabled = false;
                setupPanelDisplayIndex++;
            }
        }

        /// <summary>
        /// Re-decides which panels between SQL and Progress are enabled, based on the plug-ins
        /// chosen for install. It disables them all, then re-enables only the panels some chosen
        /// package needs. The finish panel is left untouched.
        /// </summary>
        private void updateSetupPanelList()
        {
            PlugInConfigurationCollection plugInsToInstall = PlugInContext.PlugIns.PlugInsToInstall;

            setupPanels[SqlPanel.SetupPanelId].Enabled = false;
            setupPanels[ServicesPanel.SetupPanelId].Enabled = false;
            // Starts at index 5 (Services) and stops before the last index. It therefore also
            // disables Progress at Count-2, which is re-enabled after the loop.
            for (int i = 5; i < setupPanels.Count - 1; i++)
            {
                setupPanels[i].Enabled = false;
            }
            // The SQL panel is needed when SQL is a global requirement or a requirement of any
            // chosen package, and only if SQL is not already configured.
            if (PlugInContext.GlobalRequirements.Contains("mssql2005") && !PlugInContext.IsDalleMexSqlConfigured)
            {
                setupPanels[SqlPanel.SetupPanelId].Enabled = true;
            }

            for (int i = 0, j = plugInsToInstall.Count; i < j; i++)
            {
                PlugInConfiguration plugInPackage = plugInsToInstall[i];

                if (!setupPanels[SqlPanel.SetupPanelId].Enabled && plugInPackage.Requirements.Contains("mssql2005") && !PlugInContext.IsDalleMexSqlConfigured)
                {
                    setupPanels[SqlPanel.SetupPanelId].Enabled = true;
                }
                // The services panel is enabled as soon as any chosen package declares at least
                // one service.
                if (!setupPanels[ServicesPanel.SetupPanelId].Enabled && plugInPackage.Services.Count > 0)
                {
                    setupPanels[ServicesPanel.SetupPanelId].Enabled = true;
                }
                // Plug-in panels are looked up by the package Id. A null result means the package
                // has no panel, so it is skipped.
                SetupPanel panel = setupPanels[plugInPackage.Id];
                if (panel != null) panel.Enabled = true;
            }

            setupPanels[ProgressPanel.SetupPanelId].Enabled = true;
        }

        /// <summary>
        /// Steps back to the nearest earlier panel that is enabled and has content. At index 1
        /// (Selection) Previous stays visible but disabled, because the intro at 0 is not reachable
        /// from here.
        /// </summary>
        private void previousButton_Click(object sender, EventArgs e)
        {
            setupPanels[setupPanelDisplayIndex].ClosePanel();

            do
            {
                setupPanelDisplayIndex--;
            } while (!setupPanels[setupPanelDisplayIndex].Enabled || !setupPanels[setupPanelDisplayIndex].HasContent());

            if (setupPanelDisplayIndex == 1)
            {
                previousButton.Enabled = false;
                previousButton.Visible = true;
                changeButton.Visible = false;
                nextButton.Enabled = true;
                nextButton.Visible = true;
                continueButton.Visible = false;
            }
            else
            {
                previousButton.Enabled = true;
                previousButton.Visible = true;
                changeButton.Visible = false;
                nextButton.Enabled = true;
                nextButton.Visible = true;
                continueButton.Visible = false;
            }

            loadPanel();

            changeHelpUrl((setupPanels[setupPanelDisplayIndex]).HelpUrl);
        }

        /// <summary>
        /// Validates the current panel and stops without moving if validation fails. Otherwise it
        /// closes the panel and advances. The panel list is recomputed after Selection (index 1)
        /// and after the SQL panel, because either can change which later panels apply.
        /// </summary>
        private void nextButton_Click(object sender, EventArgs e)
        {
            if (!(setupPanels[setupPanelDisplayIndex]).ValidateSettings()) return;

            setupPanels[setupPanelDisplayIndex].ClosePanel();

            if (setupPanels[setupPanelDisplayIndex] is SqlPanel)
            {
                updateSetupPanelList();
            }
            // When removal of everything is requested, all configuration panels are skipped and
            // the cursor jumps straight to Progress at Count-2.
            if (PlugInContext.IsRemoveAllRequested)
            {
                setupPanelDisplayIndex = setupPanels.Count - 2;
            }
            else
            {
                if (setupPanelDisplayIndex == 1) updateSetupPanelList();

                // Skips disabled or empty panels. With 2 plug-in panels (Count 10) and only the
                // second enabled, Next from Services at 5 passes over 6 and lands on 7.
                do
                {
                    setupPanelDisplayIndex++;
                } while (!setupPanels[setupPanelDisplayIndex].Enabled || !setupPanels[setupPanelDisplayIndex].HasContent());
            }

            // Before Progress the wizard shows Previous/Next. On Progress it shows
            // Change/Continue, so the user either starts processing or goes back to the selection.
            if (setupPanelDisplayIndex < setupPanels.Count - 2)
            {
                previousButton.Enabled = true;
                previousButton.Visible = true;
                changeButton.Visible = false;
                nextButton.Enabled = true;
                nextButton.Visible = true;
                continueButton.Visible = false;
            }
            else
            {
                previousButton.Visible = false;
                changeButton.Visible = true;
                nextButton.Visible = false;
                continueButton.Visible = true;
            }

            loadPanel();

            changeHelpUrl((setupPanels[setupPanelDisplayIndex]).HelpUrl);
        }

        /// <summary>
        /// Drives the steps that use Continue. At -1 it loads the intro. At 0 it leaves the intro.
        /// At Count-2 it starts processing. At Count-1 it shows the finish panel and its exit
        /// buttons.
        /// </summary>
        private void continueButton_Click(object sender, EventArgs e)
        {
            if (setupPanelDisplayIndex == -1)
            {
                loadIntroPanel();
            }
            else if (setupPanelDisplayIndex == 0)
            {
                setupPanels[setupPanelDisplayIndex].ClosePanel();

                // Leaving the intro normally goes to Selection at 1. If removal of everything is
                // requested, it jumps to Progress at Count-2.
                setupPanelDisplayIndex = PlugInContext.IsRemoveAllRequested ? setupPanels.Count - 2 : 1;

                if (setupPanelDisplayIndex == 1)
                {
                    previousButton.Enabled = false;
                    previousButton.Visible = true;
                    changeButton.Visible = false;
                    nextButton.Enabled = true;
                    nextButton.Visible = true;
                    continueButton.Visible = false;
                }
                else
                {
                    previousButton.Visible = false;
                    changeButton.Visible = true;
                    nextButton.Visible = false;
                    continueButton.Visible = true;
                }

                loadPanel();
                // The help window is opened automatically on first reaching the selection panel,
                // unless one is already visible.
                if (setupPanelDisplayIndex == 1 && !isHelpVisible())
                {
                    helpUrl = (setupPanels[setupPanelDisplayIndex]).HelpUrl;
                    initHelp();
                }
                changeHelpUrl((setupPanels[setupPanelDisplayIndex]).HelpUrl);
            }
            else
            {
                // Starts processing. Continue stays disabled until invokeProgressFinish re-enables
                // it, and the console is opened automatically so the log can be followed.
                if (setupPanelDisplayIndex == setupPanels.Count - 2)
                {
                    previousButton.Visible = false;
                    changeButton.Visible = false;
                    nextButton.Visible = false;
                    continueButton.Enabled = false;
                    continueButton.Visible = true;
                    consoleCheckBox.Visible = true;
                    consoleCheckBox.Checked = true;
                    // Calling the click handler directly creates the console exactly as a user
                    // check would. Setting Checked alone does not create it.
                    consoleCheckBox_Click(this, EventArgs.Empty);
                    ProgressPanel progressPanel = (ProgressPanel)setupPanels[setupPanelDisplayIndex];
                    progressPanel.Process();
                }
                else if (setupPanelDisplayIndex == setupPanels.Count - 1)
                {
                    previousButton.Visible = false;
                    changeButton.Visible = false;
                    nextButton.Visible = false;
                    continueButton.Visible = false;
                    cancelButton.Visible = false;

                    // A non-empty FeedbackUrl swaps the single Finish button for the two send/exit
                    // buttons, which share its position.
                    bool feedbackEnabled = !string.IsNullOrEmpty(ConfigurationManager.AppSettings["FeedbackUrl"]);

                    finishButton.Visible = !feedbackEnabled;
                    finishButton.Enabled = !feedbackEnabled;

                    sendAndExitButton.Visible = feedbackEnabled;
                    sendAndExitButton.Enabled = feedbackEnabled;

                    exitWithoutSendingButton.Visible = feedbackEnabled;
                    exitWithoutSendingButton.Enabled = feedbackEnabled;

                    // The start-services checkbox is never shown when everything is being removed.
                    if (!PlugInContext.IsRemoveAllRequested)
                    {
                        startServicesCheckBox.Visible = PlugInContext.FinishStartServicesVisible;
                    }

                    loadPanel();

                    changeHelpUrl((setupPanels[setupPanelDisplayIndex]).HelpUrl);
                }
            }
        }

        /// <summary>
        /// Returns to the selection panel at index 1 from the progress step, with Previous disabled
        /// as on first arrival.
        /// </summary>
        private void changeButton_Click(object sender, EventArgs e)
        {
            setupPanels[setupPanelDisplayIndex].ClosePanel();

            setupPanelDisplayIndex = 1;

            previousButton.Enabled = false;
            previousButton.Visible = true;
            changeButton.Visible = false;
            nextButton.Enabled = true;
            nextButton.Visible = true;
            continueButton.Visible = false;

            loadPanel();

            changeHelpUrl((setupPanels[setupPanelDisplayIndex]).HelpUrl);
        }

        private void cancelButton_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Finish runs the same exit steps as exiting without sending feedback.
        /// </summary>
        private void finishButton_Click(object sender, EventArgs e)
        {
            exitWithoutSendingButton_Click(this, EventArgs.Empty);
        }

        /// <summary>
        /// Creating the console seeds it with the log written so far. It is placed directly below
        /// the form at the same width and 150 pixels high, and registered as PlugInLogger.Console
        /// so later log lines reach it. Unchecking closes it and clears that registration.
        /// </summary>
        private void consoleCheckBox_Click(object sender, EventArgs e)
        {
            if (consoleCheckBox.Checked)
            {
                consoleLogger = new ConsoleLogger();
                consoleLogger.Init(PlugInLogger.Log);
                consoleLogger.Show(this);
                consoleLogger.Location = new Point(Location.X, Location.Y + this.Height);
                consoleLogger.Size = new Size(this.Width, 150);
                PlugInLogger.Console = consoleLogger;
            }
            else
            {
                if (consoleLogger != null) consoleLogger.Close();
                consoleLogger = null;
                PlugInLogger.Console = null;
            }
        }

        /// <summary>
        /// Opens the current topic in the help file. Any exception is swallowed so a missing or
        /// unreadable help file does not stop the wizard.
        /// </summary>
        private void helpPictureBox_Click(object sender, EventArgs e)
        {
            try {
                Help.ShowHelp(this, helpFile, HelpNavigator.Topic, helpUrl);
            } catch {}
        }

        /// <summary>
        /// For an existing install the help window opens as soon as the form appears. A clean
        /// install opens it later, in continueButton_Click, when the selection panel is reached.
        /// </summary>
        private void SetupForm_Shown(object sender, EventArgs e) {
            if (PlugInContext.IsDalleMexInstalled && !isHelpVisible()) initHelp();
        }

        /// <summary>
        /// Replaces the container's content with the current panel, fills the container with it,
        /// then calls OpenPanel.
        /// </summary>
        private void loadPanel()
        {
            setupPanelContainer.Controls.Clear();
            setupPanelContainer.Controls.Add(setupPanels[setupPanelDisplayIndex]);
            setupPanels[setupPanelDisplayIndex].Dock = DockStyle.Fill;
            setupPanels[setupPanelDisplayIndex].OpenPanel();
        }

        /// <summary>
        /// Opens help only when the DisplayHelp app setting is "yes" in any letter case. It finds
        /// the help window by its localized title or by the fallback title, sends two keystroke
        /// sequences to it, and docks it to the right of the form. If the form is at X=80 and 650
        /// wide, the help window goes to X=730 with width 400 and the form's height.
        /// </summary>
        private void initHelp()
        {
            try {
                if (!string.Equals("yes", ConfigurationManager.AppSettings["DisplayHelp"], StringComparison.CurrentCultureIgnoreCase)) return;
                Help.ShowHelp(this, helpFile, HelpNavigator.Topic, helpUrl);
                if (string.IsNullOrEmpty(helpWindowTitle))
                    helpWindowTitle = Locales.GetText("help_window_title");
                int helpWindowhWnd = FindWindow(null, helpWindowTitle);
                if (helpWindowhWnd == 0)
                    helpWindowhWnd = FindWindow(null, "HTML Help");
                if (helpWindowhWnd == 0)
                    return;
                IntPtr helpWindowIntPtr = new IntPtr(helpWindowhWnd);
                SetForegroundWindow(helpWindowIntPtr);
                System.Windows.Forms.SendKeys.SendWait("%s");
                System.Windows.Forms.SendKeys.SendWait("%ot");
                int X = this.Location.X + this.Width;
                int Y = this.Location.Y;
                int cx = 400;
                int cy = this.Height;
                SetWindowPos(helpWindowIntPtr, new IntPtr(-2), X, Y, cx, cy, 64);
                // Gives focus back to the wizard after the help window was brought to the front.
                this.Activate();
            } catch {}
        }

        /// <summary>
        /// Reports whether a window with the localized help title, or with the fallback title,
        /// exists anywhere on the desktop.
        /// </summary>
        private bool isHelpVisible()
        {
            if (string.IsNullOrEmpty(helpWindowTitle))
                helpWindowTitle = Locales.GetText("help_window_title");
            int helpWindowhWnd = FindWindow(null, helpWindowTitle);
            if (helpWindowhWnd == 0)
                helpWindowhWnd = FindWindow(null, "HTML Help");
            return !(helpWindowhWnd == 0);
        }

        /// <summary>
        /// Returns early, leaving helpUrl unchanged, when the topic is the same or no help window
        /// is found. Otherwise it stores the topic, shows it and returns focus to the form.
        /// </summary>
        private void changeHelpUrl(string newHelpUrl)
        {
            if (helpUrl == newHelpUrl) return;
            if (!isHelpVisible()) return;
            helpUrl = newHelpUrl;
            Help.ShowHelp(this, helpFile, HelpNavigator.Topic, helpUrl);
            this.Activate();
        }

        /// <summary>
        /// Runs on every exit path, because each exit button ends with Close. It saves cached input
        /// and appends the session log to install.log in the setup folder. Errors are swallowed so
        /// closing is never blocked.
        /// </summary>
        private void SetupForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            try
            {
                CachedUserInput.Save();

                string log = PlugInLogger.Log;

                // Nothing is written when the log is empty, so install.log is not created for an
                // empty session.
                if (log.Length > 0)
                {
                    string logFile = Path.Combine(PlugInContext.SetupFolder, @"install.log");

                    using (StreamWriter sw = new StreamWriter(new FileStream(logFile, FileMode.Append, FileAccess.Write, FileShare.Read | FileShare.Write | FileShare.Delete)))
                    {
                        sw.Write(log);
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Builds a local copy of the feedback form, filled with the finish panel's answers, and
        /// posts the same answers to the web service at FeedbackUrl. It then runs the same finish
        /// steps as exitWithoutSendingButton_Click and closes. Each of these two stages has its own
        /// try block, so a feedback failure does not skip the finish steps.
        /// </summary>
        private void sendAndExitButton_Click(object sender, EventArgs e)
        {
            string installLogFileName = null;

            try
            {
                string feedbackUrl = ConfigurationManager.AppSettings["FeedbackUrl"];

                if (!string.IsNullOrEmpty(feedbackUrl))
                {
                    FinishPanel finishPanel = (FinishPanel)setupPanels[setupPanels.Count - 1];
                    System.Collections.Specialized.NameValueCollection nameValues = finishPanel.FeedbackParameters;
                    string Country = nameValues["Country"];
                    string Company = nameValues["Company"];
                    string IsInstallationConfusing = nameValues["IsInstallationConfusing"];
                    string Name = nameValues["Name"];
                    string Phone = nameValues["Phone"];
                    string Email = nameValues["Email"];
                    string Comment = nameValues["Comment"];
                    string UsageMode = nameValues["UsageMode"];
                    string UsageTimeframe = nameValues["UsageTimeframe"];
                    string Reason = nameValues["Reason"];
                    string InstallLog = nameValues["InstallLog"];

                    // The copy is named with a 14-digit local timestamp in yyyyMMddHHmmss form,
                    // placed in the setup folder.
                    installLogFileName = Path.Combine(PlugInContext.SetupFolder, string.Format(@"FeedbackService-{0}.htm", DateTime.Now.ToString("yyyyMMddHHmmss")));

                    string feedbackFile = null;
                    string feedbackContent = null;

                    // When the product is not installed, the uninstall template and web method are
                    // used, passing Reason. Otherwise the install variants are used, passing
                    // UsageMode and UsageTimeframe.
                    if (!PlugInContext.IsDalleMexInstalled)
                    {
                        feedbackFile = Path.Combine(PlugInContext.SetupFolder, @"FeedbackServiceUninstall_default.htm");
                        File.Copy(feedbackFile, installLogFileName);
                        using (StreamReader sr = new StreamReader(new FileStream(installLogFileName, FileMode.Open, FileAccess.Read, FileShare.Read | FileShare.Write | FileShare.Delete)))
                        {
                            feedbackContent = sr.ReadToEnd();
                        }
                    }
                    else
                    {
                        feedbackFile = Path.Combine(PlugInContext.SetupFolder, @"FeedbackServiceInstall_default.htm");
                        File.Copy(feedbackFile, installLogFileName);
                        using (StreamReader sr = new StreamReader(new FileStream(installLogFileName, FileMode.Open, FileAccess.Read, FileShare.Read | FileShare.Write | FileShare.Delete)))
                        {
                            feedbackContent = sr.ReadToEnd();
                        }
                    }
                    // Values are inserted by matching each input's closing name="..."> text. Text
                    // fields receive a value attribute, while comment and installLog get their
                    // text placed after the tag. A template without those exact fragments is left
                    // unchanged.
                    if(!string.IsNullOrEmpty(feedbackContent))
                    {
                        feedbackContent = feedbackContent.Replace(@"{FeedbackUrl}", feedbackUrl);
                        feedbackContent = feedbackContent.Replace(@" name=""country"">", @" name=""country"" value=""" + Country + @""">");
                        feedbackContent = feedbackContent.Replace(@" name=""company"">", @" name=""company"" value=""" + Company + @""">");
                        feedbackContent = feedbackContent.Replace(@" name=""isInstallationConfusing"">", @" name=""isInstallationConfusing"" value=""" + IsInstallationConfusing + @""">");
                        feedbackContent = feedbackContent.Replace(@" name=""name"">", @" name=""name"" value=""" + Name + @""">");
                        feedbackContent = feedbackContent.Replace(@" name=""phone"">", @" name=""phone"" value=""" + Phone + @""">");
                        feedbackContent = feedbackContent.Replace(@" name=""email"">", @" name=""email"" value=""" + Email + @""">");
                        feedbackContent = feedbackContent.Replace(@" name=""comment"">", @" name=""comment"">" + Comment);
                        feedbackContent = feedbackContent.Replace(@" name=""usageMode"">", @" name=""usageMode"" value=""" + UsageMode + @""">");
                        feedbackContent = feedbackContent.Replace(@" name=""usageTimeframe"">", @" name=""usageTimeframe"" value=""" + UsageTimeframe + @""">");
                        feedbackContent = feedbackContent.Replace(@" name=""reason"">", @" name=""reason"" value=""" + Reason + @""">");
                        feedbackContent = feedbackContent.Replace(@" name=""installLog"">", @" name=""installLog"">" + InstallLog);
                    }

                    if (!PlugInContext.IsDalleMexInstalled)
                    {
                        // FileMode.Create overwrites the template copy with the filled-in content
                        // before the service call.
                        using (StreamWriter sw = new StreamWriter(new FileStream(installLogFileName, FileMode.Create, FileAccess.Write, FileShare.Read | FileShare.Write | FileShare.Delete)))
                        {
                            sw.Write(feedbackContent);
                        }
                        DalleMex.Setup.Lorriria.CustomerFeedback.FeedbackService feedbackService = new DalleMex.Setup.Lorriria.CustomerFeedback.FeedbackService();
                        // The service call authenticates as the current Windows user.
                        feedbackService.Credentials = System.Net.CredentialCache.DefaultNetworkCredentials;
                        feedbackService.Url = feedbackUrl;
                        feedbackService.HNSPEUninstallFeedback(Country, Company, IsInstallationConfusing, Name, Phone, Email, Comment, Reason, InstallLog);
                    }
                    else
                    {
                        using (StreamWriter sw = new StreamWriter(new FileStream(installLogFileName, FileMode.Create, FileAccess.Write, FileShare.Read | FileShare.Write | FileShare.Delete)))
                        {
                            sw.Write(feedbackContent);
                        }
                        DalleMex.Setup.Lorriria.CustomerFeedback.FeedbackService feedbackService = new DalleMex.Setup.Lorriria.CustomerFeedback.FeedbackService();
                        feedbackService.Credentials = System.Net.CredentialCache.DefaultNetworkCredentials;
                        feedbackService.Url = feedbackUrl;
                        feedbackService.HNSPEInstallFeedback(Country, Company, IsInstallationConfusing, Name, Phone, Email, Comment, UsageMode, UsageTimeframe, InstallLog);
                    }
                }
            }
            catch
            {
            }

            try
            {
                // The finish steps run only for an installed product that was not fully removed.
                if (PlugInContext.IsDalleMexInstalled && !PlugInContext.IsRemoveAllRequested)
                {
                    string dallemexconfig = null;
                    string dallemexconfigFile = Path.Combine(PlugInContext.DallemexFolder, @"dallemexconfig.xml");

                    if (File.Exists(dallemexconfigFile))
                    {
                        using (StreamReader sr = new StreamReader(new FileStream(dallemexconfigFile, FileMode.Open, FileAccess.Read, FileShare.Read | FileShare.Write | FileShare.Delete)))
                        {
                            dallemexconfig = sr.ReadToEnd();
                        }

                        // Every occurrence of the literal default install path in the config file
                        // is replaced with the actual install folder, and the file is rewritten in
                        // full.
                        dallemexconfig = dallemexconfig.Replace(@"C:\DalleMex", PlugInContext.DallemexFolder);

                        using (StreamWriter sw = new StreamWriter(new FileStream(dallemexconfigFile, FileMode.Create, FileAccess.Write, FileShare.Read | FileShare.Write | FileShare.Delete)))
                        {
                            sw.Write(dallemexconfig);
                        }
                    }

                    if (startServicesCheckBox.Checked)
                    {
                        ServiceUtilities.StartAll();
                    }

                    try
                    {
                        // Opens the finish page through the shell. A failure here is caught so the
                        // form still closes.
                        Process.Start(PlugInContext.FinishPageUrl);
                    }
                    catch (Exception exc)
                    {
                        string excMessage = exc.Message;
                    }
                    finally
                    {
                    }
                }
            }
            catch
            {
            }

            this.Close();
        }

        /// <summary>
        /// Same finish steps as the second stage of sendAndExitButton_Click, without any feedback.
        /// Finish also routes here.
        /// </summary>
        private void exitWithoutSendingButton_Click(object sender, EventArgs e)
        {
            try
            {
                if (PlugInContext.IsDalleMexInstalled && !PlugInContext.IsRemoveAllRequested)
                {
                    string dallemexconfig = null;
                    string dallemexconfigFile = Path.Combine(PlugInContext.DallemexFolder, @"dallemexconfig.xml");

                    if (File.Exists(dallemexconfigFile))
                    {
                        using (StreamReader sr = new StreamReader(new FileStream(dallemexconfigFile, FileMode.Open, FileAccess.Read, FileShare.Read | FileShare.Write | FileShare.Delete)))
                        {
                            dallemexconfig = sr.ReadToEnd();
                        }

                        dallemexconfig = dallemexconfig.Replace(@"C:\DalleMex", PlugInContext.DallemexFolder);

                        using (StreamWriter sw = new StreamWriter(new FileStream(dallemexconfigFile, FileMode.Create, FileAccess.Write, FileShare.Read | FileShare.Write | FileShare.Delete)))
                        {
                            sw.Write(dallemexconfig);
                        }
                    }

                    if (startServicesCheckBox.Checked)
                    {
                        ServiceUtilities.StartAll();
                    }

                    try
                    {
                        Process.Start(PlugInContext.FinishPageUrl);
                    }
                    catch (Exception exc)
                    {
                        string excMessage = exc.Message;
                    }
                    finally
                    {
                    }
                }
            }
            catch
            {
            }

            this.Close();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout. Change and Previous share one spot, Continue and Next share another,
        /// and Cancel and Finish share a third. The send/exit pair overlaps the right-hand buttons,
        /// which is why the handlers always toggle Visible on the whole group together.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SetupForm));
            this.buttonPanel = new System.Windows.Forms.Panel();
            this.startServicesCheckBox = new System.Windows.Forms.CheckBox();
            this.consoleCheckBox = new System.Windows.Forms.CheckBox();
            this.helpPictureBox = new System.Windows.Forms.PictureBox();
            this.cancelButton = new System.Windows.Forms.Button();
            this.changeButton = new System.Windows.Forms.Button();
            this.previousButton = new System.Windows.Forms.Button();
            this.continueButton = new System.Windows.Forms.Button();
            this.nextButton = new System.Windows.Forms.Button();
            this.finishButton = new System.Windows.Forms.Button();
            this.exitWithoutSendingButton = new System.Windows.Forms.Button();
            this.sendAndExitButton = new System.Windows.Forms.Button();
            this.setupPanelContainer = new System.Windows.Forms.Panel();
            this.buttonPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.helpPictureBox)).BeginInit();
            this.SuspendLayout();
            this.buttonPanel.BackColor = System.Drawing.Color.Transparent;
            this.buttonPanel.Controls.Add(this.startServicesCheckBox);
            this.buttonPanel.Controls.Add(this.consoleCheckBox);
            this.buttonPanel.Controls.Add(this.helpPictureBox);
            this.buttonPanel.Controls.Add(this.cancelButton);
            this.buttonPanel.Controls.Add(this.changeButton);
            this.buttonPanel.Controls.Add(this.previousButton);
            this.buttonPanel.Controls.Add(this.continueButton);
            this.buttonPanel.Controls.Add(this.nextButton);
            this.buttonPanel.Controls.Add(this.finishButton);
            this.buttonPanel.Controls.Add(this.exitWithoutSendingButton);
            this.buttonPanel.Controls.Add(this.sendAndExitButton);
            this.buttonPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.buttonPanel.Location = new System.Drawing.Point(0, 405);
            this.buttonPanel.Name = "buttonPanel";
            this.buttonPanel.Size = new System.Drawing.Size(632, 48);
            this.buttonPanel.TabIndex = 0;
            // 
            // startServicesCheckBox
            // 
            this.startServicesCheckBox.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom)));
            this.startServicesCheckBox.AutoSize = true;
            this.startServicesCheckBox.Checked = true;
            this.startServicesCheckBox.CheckState = System.Windows.Forms.CheckState.Checked;
            this.startServicesCheckBox.Location = new System.Drawing.Point(153, 20);
            this.startServicesCheckBox.Name = "startServicesCheckBox";
            this.startServicesCheckBox.Size = new System.Drawing.Size(90, 17);
            this.startServicesCheckBox.TabIndex = 7;
            this.startServicesCheckBox.Text = "Start services";
            this.startServicesCheckBox.UseVisualStyleBackColor = true;
            this.startServicesCheckBox.Visible = false;
            // 
            // consoleCheckBox
            // 
            this.consoleCheckBox.AutoSize = true;
            this.consoleCheckBox.Location = new System.Drawing.Point(43, 20);
            this.consoleCheckBox.Name = "consoleCheckBox";
            this.consoleCheckBox.Size = new System.Drawing.Size(94, 17);
            this.consoleCheckBox.TabIndex = 2;
            this.consoleCheckBox.Text = "Show Console";
            this.consoleCheckBox.UseVisualStyleBackColor = true;
            this.consoleCheckBox.Click += new System.EventHandler(this.consoleCheckBox_Click);
            // 
            // helpPictureBox
            // 
            this.helpPictureBox.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.helpPictureBox.Image = ((System.Drawing.Image)(resources.GetObject("helpPictureBox.Image")));
            this.helpPictureBox.Location = new System.Drawing.Point(12, 20);
            this.helpPictureBox.Name = "helpPictureBox";
            this.helpPictureBox.Size = new System.Drawing.Size(16, 16);
            this.helpPictureBox.TabIndex = 1;
            this.helpPictureBox.TabStop = false;
            this.helpPictureBox.Click += new System.EventHandler(this.helpPictureBox_Click);
            // 
            // cancelButton
            // 
            this.cancelButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.cancelButton.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("cancelButton.BackgroundImage")));
            this.cancelButton.Location = new System.Drawing.Point(545, 13);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size(75, 23);
            this.cancelButton.TabIndex = 6;
            this.cancelButton.Text = "Cancel";
            this.cancelButton.UseVisualStyleBackColor = true;
            this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
            // 
            // changeButton
            // 
            this.changeButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.changeButton.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("changeButton.BackgroundImage")));
            this.changeButton.Location = new System.Drawing.Point(383, 13);
            this.changeButton.Name = "changeButton";
            this.changeButton.Size = new System.Drawing.Size(75, 23);
            this.changeButton.TabIndex = 4;
            this.changeButton.Text = "Change";
            this.changeButton.UseVisualStyleBackColor = true;
            this.changeButton.Click += new System.EventHandler(this.changeButton_Click);
            // 
            // previousButton
            // 
            this.previousButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.previousButton.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("previousButton.BackgroundImage")));
            this.previousButton.Location = new System.Drawing.Point(383, 13);
            this.previousButton.Name = "previousButton";
            this.previousButton.Size = new System.Drawing.Size(75, 23);
            this.previousButton.TabIndex = 4;
            this.previousButton.Text = "Previous";
            this.previousButton.UseVisualStyleBackColor = true;
            this.previousButton.Click += new System.EventHandler(this.previousButton_Click);
            // 
            // continueButton
            // 
            this.continueButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.continueButton.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("continueButton.BackgroundImage")));
            this.continueButton.Location = new System.Drawing.Point(464, 13);
            this.continueButton.Name = "continueButton";
            this.continueButton.Size = new System.Drawing.Size(75, 23);
            this.continueButton.TabIndex = 5;
            this.continueButton.Text = "Continue";
            this.continueButton.UseVisualStyleBackColor = true;
            this.continueButton.Click += new System.EventHandler(this.continueButton_Click);
            // 
            // nextButton
            // 
            this.nextButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.nextButton.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("nextButton.BackgroundImage")));
            this.nextButton.Location = new System.Drawing.Point(464, 13);
            this.nextButton.Name = "nextButton";
            this.nextButton.Size = new System.Drawing.Size(75, 23);
            this.nextButton.TabIndex = 5;
            this.nextButton.Text = "Next";
            this.nextButton.UseVisualStyleBackColor = true;
            this.nextButton.Click += new System.EventHandler(this.nextButton_Click);
            // 
            // finishButton
            // 
            this.finishButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom)));
            this.finishButton.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("finishButton.BackgroundImage")));
            this.finishButton.Location = new System.Drawing.Point(545, 13);
            this.finishButton.Name = "finishButton";
            this.finishButton.Size = new System.Drawing.Size(75, 23);
            this.finishButton.TabIndex = 3;
            this.finishButton.Text = "Finish";
            this.finishButton.UseVisualStyleBackColor = true;
            this.finishButton.Visible = false;
            this.finishButton.Click += new System.EventHandler(this.finishButton_Click);
            // 
            // exitWithoutSendingButton
            // 
            this.exitWithoutSendingButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.exitWithoutSendingButton.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("exitWithoutSendingButton.BackgroundImage")));
            this.exitWithoutSendingButton.Location = new System.Drawing.Point(463, 13);
            this.exitWithoutSendingButton.Name = "exitWithoutSendingButton";
            this.exitWithoutSendingButton.Size = new System.Drawing.Size(157, 23);
            this.exitWithoutSendingButton.TabIndex = 9;
            this.exitWithoutSendingButton.Text = "EXIT WITHOUT SENDING";
            this.exitWithoutSendingButton.UseVisualStyleBackColor = true;
            this.exitWithoutSendingButton.Click += new System.EventHandler(this.exitWithoutSendingButton_Click);
            // 
            // sendAndExitButton
            // 
            this.sendAndExitButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.sendAndExitButton.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("sendAndExitButton.BackgroundImage")));
            this.sendAndExitButton.Location = new System.Drawing.Point(346, 13);
            this.sendAndExitButton.Name = "sendAndExitButton";
            this.sendAndExitButton.Size = new System.Drawing.Size(112, 23);
            this.sendAndExitButton.TabIndex = 8;
            this.sendAndExitButton.Text = "SEND AND EXIT";
            this.sendAndExitButton.UseVisualStyleBackColor = true;
            this.sendAndExitButton.Click += new System.EventHandler(this.sendAndExitButton_Click);
            // 
            // setupPanelContainer
            // 
            this.setupPanelContainer.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.setupPanelContainer.BackColor = System.Drawing.Color.Transparent;
            this.setupPanelContainer.Location = new System.Drawing.Point(12, 9);
            this.setupPanelContainer.Margin = new System.Windows.Forms.Padding(0);
            this.setupPanelContainer.Name = "setupPanelContainer";
            this.setupPanelContainer.Size = new System.Drawing.Size(608, 393);
            this.setupPanelContainer.TabIndex = 1;
            // 
            // SetupForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("$this.BackgroundImage")));
            this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.ClientSize = new System.Drawing.Size(632, 453);
            this.Controls.Add(this.setupPanelContainer);
            this.Controls.Add(this.buttonPanel);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MinimumSize = new System.Drawing.Size(480, 360);
            this.Name = "SetupForm";
            this.Text = "SetupForm";
            this.Shown += new System.EventHandler(SetupForm_Shown);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(SetupForm_FormClosing);
            this.buttonPanel.ResumeLayout(false);
            this.buttonPanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.helpPictureBox)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
