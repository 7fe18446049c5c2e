/*
 * Shows the last page of the setup wizard, works out whether the remove, modify or install run
 * succeeded, and then either completes the product folder or cleans up after a full removal.
 * OpenPanel and HelpUrl both call getProcessSuccess lazily and share the processSuccess code it
 * leaves, so whichever runs first fixes the result for the life of the panel. With feedback
 * enabled, OpenPanel localises a tabbed form and drops the reason page that does not fit the
 * result, and FeedbackParameters later reads that form back as name/value pairs. A successful
 * install or modify saves the context, calls ServiceUtilities.StopAll, copies licence files and
 * sets the event log policy. A successful full removal deletes folder contents, registry keys and
 * machine configuration entries through cleanMachineConfig.
 */
#region Using Directives

using System;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;

using EventLog = System.Diagnostics.EventLog;

using DalleMex.Setup.PlugIn;
using DalleMex.Setup.PlugIn.Utilities;

#endregion

namespace DalleMex.Setup.Controls
{
    #region Class FinishPanel

    /// <summary>
    /// Finish Panel of the Setup Plug-In.
    /// </summary>
    public class FinishPanel : SetupPanel
    {
        #region Constants

        /// <summary>
        /// Setup Panel Id of this Plug-In.
        /// </summary>
        public const string SetupPanelId = "FinishPanelId";

        #endregion

        #region Features

        #region Control Features

        #region Property FeedbackEnabled

        /// <summary>
        /// Gets or sets if the Feedback is enabled.
        /// </summary>
        /// <value>Is Feedback enabled.</value>
        public bool FeedbackEnabled
        {
            // Starts as true from the field initialiser.
            get { return feedbackEnabled; }
            // OpenPanel reads the flag once when it runs, so a change made after the panel has
            // opened does not alter the layout already chosen.
            set { feedbackEnabled = value; }
        }

        #endregion

        #region Property FeedbackParameters

        /// <summary>
        /// Gets the Feedback Parameters.
        /// </summary>
        /// <value>Feedback Parameters.</value>
        public NameValueCollection FeedbackParameters
        {
            // Reading this before OpenPanel returns the designer captions and the designer comment
            // text, because the localised texts and the cleared comment box are set only in
            // OpenPanel.
            get
            {
                // A new collection is built on every read from the current control values, so
                // changes made later in the form are included.
                NameValueCollection parameters = new NameValueCollection();

                // The status box gets no text in the designer and is filled from PlugInLogger.Log
                // only when feedback is enabled, so in any other case this key carries an empty
                // string.
                parameters.Add("InstallLog", installStatusLogTextBox.Text);

                // The guidance fields are passed exactly as typed, with no trimming or validation,
                // and an empty box gives an empty string.
                parameters.Add("Name", guidanceNameTextBox.Text);
                parameters.Add("Phone", guidancePhoneTextBox.Text);
                parameters.Add("Email", guidanceEmailTextBox.Text);
                // OpenPanel empties this box only in the feedback branch. Without feedback it
                // still holds the four sample lines from the designer.
                parameters.Add("Comment", guidanceCommentTextBox.Text);

                // The optional-info page is never removed and the hidden tab control keeps its
                // text boxes, so these two keys are read in every mode.
                parameters.Add("Country", optInfoCountryTextBox.Text);
                parameters.Add("Company", optInfoCompanyTextBox.Text);

                // Every key is always added. Groups with no checked button send an empty string,
                // and radio answers send the button's displayed, localised text.
                if (optInfoUseRadioButton1.Checked) parameters.Add("UsageMode", optInfoUseRadioButton1.Text);
                else if (optInfoUseRadioButton2.Checked) parameters.Add("UsageMode", optInfoUseRadioButton2.Text);
                else parameters.Add("UsageMode", "");
                // In removal mode the page holding these buttons is taken out of the tab control,
                // but the buttons still exist and none is checked in the designer, so the key then
                // falls through to the empty string.
                if (optInfoUsageRadioButton1.Checked) parameters.Add("UsageTimeframe", optInfoUsageRadioButton1.Text);
                else if (optInfoUsageRadioButton2.Checked) parameters.Add("UsageTimeframe", optInfoUsageRadioButton2.Text);
                else if (optInfoUsageRadioButton3.Checked) parameters.Add("UsageTimeframe", optInfoUsageRadioButton3.Text);
                else if (optInfoUsageRadioButton4.Checked) parameters.Add("UsageTimeframe", optInfoUsageRadioButton4.Text);
                else parameters.Add("UsageTimeframe", "");
                // This answer sends the fixed values "true" and "false", not the localised
                // captions, so it does not depend on the language.
                if (optInfoConfusionRadioButton1.Checked) parameters.Add("IsInstallationConfusing", "true");
                else if (optInfoConfusionRadioButton2.Checked) parameters.Add("IsInstallationConfusing", "false");
                else parameters.Add("IsInstallationConfusing", "");

                // The first uninstall reason is checked by default in the designer, so unless the
                // user picks another, "Reason" carries its text.
                if (uninstallReasonRadioButton1.Checked) parameters.Add("Reason", uninstallReasonRadioButton1.Text);
                else if (uninstallReasonRadioButton2.Checked) parameters.Add("Reason", uninstallReasonRadioButton2.Text);
                else if (uninstallReasonRadioButton3.Checked) parameters.Add("Reason", uninstallReasonRadioButton3.Text);
                else if (uninstallReasonRadioButton4.Checked) parameters.Add("Reason", uninstallReasonRadioButton4.Text);
                else if (uninstallReasonRadioButton5.Checked) parameters.Add("Reason", uninstallReasonRadioButton5.Text);
                else if (uninstallReasonRadioButton6.Checked) parameters.Add("Reason", uninstallReasonRadioButton6.Text);
                else if (uninstallReasonRadioButton7.Checked) parameters.Add("Reason", uninstallReasonRadioButton7.Text);
                else parameters.Add("Reason", "");

                // The caller gets its own collection and can change it without touching the form.
                return parameters;
            }
        }

        #endregion

        #endregion

        #region Help Features

        #region Property HelpUrl

        /// <summary>
        /// Works out the result code shared by HelpUrl and OpenPanel: 0 remove failed, 1 remove
        /// succeeded, 2 modify failed, 3 modify succeeded, 4 install failed, 5 install succeeded.
        /// It relies on processSuccess still being -1 on entry. Any plug-in whose installed state
        /// disagrees with its request sets the failure code, and the success code is set only if no
        /// failure was recorded.
        /// </summary>
        private void getProcessSuccess()
        {
            // An empty list leaves processSuccess at -1 through every loop below, so it yields the
            // success code of whichever branch is taken.
            PlugInConfigurationCollection configurations = PlugInContext.PlugIns.PlugInsToInstallOrRemove;

            int i, cnt;
            // The branch is chosen from the request kind before any plug-in is looked at. Example:
            // no remove-all, WasDalleMexInstalled true, and one plug-in InstallRequested but not
            // installed gives code 2.
            if (PlugInContext.IsRemoveAllRequested)
            {
                // Remove all requested
                for (i = 0, cnt = configurations.Count; i < cnt; i++)
                {
                    // In a full removal, any plug-in that is still installed means the removal
                    // failed, whatever state it asked for.
                    if (configurations[i].IsInstalled) processSuccess = 0;
                }
                // Still -1 here means no plug-in was left installed, so the removal succeeded.
                if (processSuccess < 0) processSuccess = 1;
            }
            else if (PlugInContext.WasDalleMexInstalled)
            {
                // DalleMex is installed
                for (i = 0, cnt = configurations.Count; i < cnt; i++)
                {
                    // Only install and remove requests are checked. Plug-ins in any other setup
                    // state cannot make the result fail.
                    switch (configurations[i].SetupState)
                    {
                        // A plug-in that asked to be installed, or is marked installed, must end
                        // up installed.
                        case SetupStates.InstallRequested:
                        case SetupStates.Installed:
                            // Once a mismatch sets the failure code, later matching plug-ins
                            // cannot clear it, because nothing in the loop sets processSuccess
                            // back to -1.
                            if (!configurations[i].IsInstalled) processSuccess = 2;
                            break;
                        // Either removal request means the plug-in must no longer be installed
                        // after setup.
                        case SetupStates.RemoveAllRequested:
                        case SetupStates.RemoveRequested:
                            // Example: a plug-in with RemoveRequested that is still installed sets
                            // 2, and the final check then leaves it at 2.
                            if (configurations[i].IsInstalled) processSuccess = 2;
                            break;
                    }
                }
                // With no mismatch the modify counts as a success. An empty list of plug-ins also
                // ends here.
                if (processSuccess < 0) processSuccess = 3;
            }
            else
            {
                // DalleMex is not installed
                for (i = 0, cnt = configurations.Count; i < cnt; i++)
                {
                    // Same check as the modify branch, but it reports with the install codes 4 and
                    // 5 because the product was not present before setup.
                    switch (configurations[i].SetupState)
                    {
                        case SetupStates.InstallRequested:
                        case SetupStates.Installed:
                            if (!configurations[i].IsInstalled) processSuccess = 4;
                            break;
                        case SetupStates.RemoveAllRequested:
                        case SetupStates.RemoveRequested:
                            // Example: on a fresh install, a plug-in with RemoveRequested that is
                            // still installed sets 4.
                            if (configurations[i].IsInstalled) processSuccess = 4;
                            break;
                    }
                }
                // Example: two plug-ins, both InstallRequested and both installed afterwards,
                // leave -1 here, so the code becomes 5.
                if (processSuccess < 0) processSuccess = 5;
            }
        }
        /// <summary>
        /// Gets the Help Url of the current Page.
        /// </summary>
        /// <value>Help Url.</value>
        public override string HelpUrl
        {
            // The first read computes the result, so reading HelpUrl before OpenPanel also fixes
            // the code. The plug-in states must already be final at that point.
            get
            {
                // Process success
                if (processSuccess < 0) getProcessSuccess();
                // Codes outside 0 to 5 cannot come from getProcessSuccess, so the empty string is
                // a fallback only.
                switch (processSuccess)
                {
                    // Each code maps to a help topic held in PlugInContext, in the same order as
                    // the status texts chosen in OpenPanel.
                    case 0:
                        return PlugInContext.HelpFinishRemoveFailed;
                    case 1:
                        return PlugInContext.HelpFinishRemoveSuccess;
                    case 2:
                        return PlugInContext.HelpFinishModifyFailed;
                    case 3:
                        return PlugInContext.HelpFinishModifySuccess;
                    case 4:
                        return PlugInContext.HelpFinishInstallFailed;
                    case 5:
                        return PlugInContext.HelpFinishInstallSuccess;
                }
                return "";
            }
        }

        #endregion

        #endregion

        #endregion

        #region Instance Variables

        #region Control Instance Variables

        /// <summary>
        /// The container released in Dispose. InitializeComponent here never assigns it, so it
        /// stays null and the Dispose check skips it.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Decides whether OpenPanel shows the full tabbed feedback form or only a one-line result
        /// in the description label.
        /// </summary>
        private bool feedbackEnabled = true;
        /// <summary>
        /// -1 means the result has not been computed yet. Once it is set it is never reset, so
        /// HelpUrl and OpenPanel always see the same value.
        /// </summary>
        private int processSuccess = -1;

        #endregion

        #endregion

        #region Constructors and Destructor

        #region Constructor FinishPanel

        /// <summary>
        /// Constructor of the FinishPanel class.
        /// </summary>
        public FinishPanel()
        {
            // Builds the controls first so the label assignments below have targets.
            InitializeComponent();

            try
            {
                // Set values
                plugInId = SetupPanelId;

                // The description set here is only a starting text. OpenPanel replaces it in both
                // of its branches.
                trademarkLabel.Text = Locales.GetText("finish_trademark");
                // Localisation errors are swallowed here, so the designer texts stay in place if a
                // lookup fails.
                descriptionLabel.Text = Locales.GetText("finish_description_InstallSuccess");
            }
            catch { }
        }

        #endregion

        #region Destructor Dispose
        /// <summary>
        /// Destructor of the FinishPanel class.
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            // Releases designer components only during explicit disposal. The base class then
            // releases the panel itself.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            // Runs for both values of disposing so the base class can release what it owns.
            base.Dispose(disposing);
        }

        #endregion

        #endregion

        #region Methods

        #region Method: Panel Open and Close Action

        /// <summary>
        /// Performs actions before a Panel is opened.
        /// </summary>
        public override void OpenPanel()
        {
            // Process success
            if (processSuccess < 0) getProcessSuccess();

            // True for codes 0 and 1, which are the removal outcomes. The titles and tab choice
            // below are keyed on this flag.
            bool uninstall = processSuccess < 2;

            // Both branches still lead to the context update or removal cleanup further down. The
            // feedback flag only changes what is shown.
            if (feedbackEnabled)
            {
                // Description
                descriptionLabel.Text = Locales.GetText("finish_description");

                // Install status
                setupTabControlPage99.Text = uninstall ? Locales.GetText("finish_Status_group_title_uninstall") : Locales.GetText("finish_Status_group_title_install");
                // No default case is needed, because getProcessSuccess always leaves a code from 0
                // to 5.
                switch (processSuccess)
                {
                    case 0:
                        installStatusDescriptionlabel.Text = Locales.GetText("finish_Status_description_RemoveFailed");
                        break;
                    case 1:
                        installStatusDescriptionlabel.Text = Locales.GetText("finish_Status_description_RemoveSuccess");
                        break;
                    case 2:
                        installStatusDescriptionlabel.Text = Locales.GetText("finish_Status_description_ModifyFailed");
                        break;
                    case 3:
                        installStatusDescriptionlabel.Text = Locales.GetText("finish_Status_description_ModifySuccess");
                        break;
                    case 4:
                        installStatusDescriptionlabel.Text = Locales.GetText("finish_Status_description_InstallFailed");
                        break;
                    case 5:
                        installStatusDescriptionlabel.Text = Locales.GetText("finish_Status_description_InstallSuccess");
                        break;
                }
                // Install status log
                installStatusLogTextBox.Text = PlugInLogger.Log;

                // Optional info
                setupTabControlPage1.Text = Locales.GetText("finish_OptionalInfo_group_title");
                // Every caption is reloaded from the locale on each call and replaces the
                // designer's English text.
                optInfoCountryLabel.Text = Locales.GetText("finish_OptionalInfo_Country_label");
                optInfoCompanyLabel.Text = Locales.GetText("finish_OptionalInfo_Company_label");
                optInfoUseLabel.Text = Locales.GetText("finish_OptionalInfo_Use_label");
                optInfoUseRadioButton1.Text = Locales.GetText("finish_OptionalInfo_Use_radio1_label");
                optInfoUseRadioButton2.Text = Locales.GetText("finish_OptionalInfo_Use_radio2_label");
                optInfoUsageLabel.Text = Locales.GetText("finish_OptionalInfo_Usage_label");
                optInfoUsageRadioButton1.Text = Locales.GetText("finish_OptionalInfo_Usage_radio1_label");
                optInfoUsageRadioButton2.Text = Locales.GetText("finish_OptionalInfo_Usage_radio2_label");
                optInfoUsageRadioButton3.Text = Locales.GetText("finish_OptionalInfo_Usage_radio3_label");
                optInfoUsageRadioButton4.Text = Locales.GetText("finish_OptionalInfo_Usage_radio4_label");
                optInfoConfusionLabel.Text = Locales.GetText("finish_OptionalInfo_Confusion_label");
                optInfoConfusionRadioButton1.Text = Locales.GetText("finish_OptionalInfo_Confusion_Yes_label");
                optInfoConfusionRadioButton2.Text = Locales.GetText("finish_OptionalInfo_Confusion_No_label");

                // Guidance Info
                setupTabControlPage2.Text = Locales.GetText("finish_Guidance_group_title");
                // The guidance wording differs only by whether the result is a removal code.
                guidanceDescriptionLabel.Text = uninstall ? Locales.GetText("finish_Guidance_description_uninstall") : Locales.GetText("finish_Guidance_description_install");
                guidanceNameLabel.Text = Locales.GetText("finish_Guidance_Name_label");
                guidancePhoneLabel.Text = Locales.GetText("finish_Guidance_Phone_label");
                guidanceEmailLabel.Text = Locales.GetText("finish_Guidance_Email_label");
                guidanceCommentLabel.Text = Locales.GetText("finish_Guidance_Comment_label");
                // Clears the designer's sample lines so they are not sent as a comment unless the
                // user types one.
                guidanceCommentTextBox.Text = "";

                // Uninstall reason
                setupTabControlPage32.Text = Locales.GetText("finish_UninstallReason_title");
                // These seven buttons keep their captions and the designer's checked first button
                // even after an install, when their page has been removed. FeedbackParameters then
                // still reports the first caption as "Reason".
                uninstallReasonRadioButton1.Text = Locales.GetText("finish_UninstallReason_radio1");
                uninstallReasonRadioButton2.Text = Locales.GetText("finish_UninstallReason_radio2");
                uninstallReasonRadioButton3.Text = Locales.GetText("finish_UninstallReason_radio3");
                uninstallReasonRadioButton4.Text = Locales.GetText("finish_UninstallReason_radio4");
                uninstallReasonRadioButton5.Text = Locales.GetText("finish_UninstallReason_radio5");
                uninstallReasonRadioButton6.Text = Locales.GetText("finish_UninstallReason_radio6");
                uninstallReasonRadioButton7.Text = Locales.GetText("finish_UninstallReason_radio7");

                // Replaced here. Without feedback the footer is hidden instead.
                footerLabel.Text = Locales.GetText("finish_footer");

                // Remove not used controls
                if (uninstall)
                {
                    // The indexes follow the order the pages are added in InitializeComponent: 0
                    // optional info, 1 guidance, 2 reason for install, 3 reason for uninstall, 4
                    // install status. Index 2 drops the install reason page and index 3 drops the
                    // uninstall reason page. Each call removes one more page, so these indexes
                    // hold only for the first call. Reordering the designer pages changes which
                    // page goes.
                    setupTabControl.TabPages.RemoveAt(2);
                }
                else
                {
                    // Example: for codes 2 to 5 this removes the uninstall reason page, leaving
                    // optional info, guidance, reason for install and install status.
                    setupTabControl.TabPages.RemoveAt(3);
                }
                try
                {
                    // A focus failure, for example while the control is not yet shown, is ignored
                    // so it cannot stop the panel from opening.
                    optInfoCountryTextBox.Focus();
                }
                catch { }
            }
            else
            {
                // Without feedback, the result text goes into the description label and the tabs
                // and footer are hidden.
                switch (processSuccess)
                {
                    // Uses the same locale keys as the status tab, so both modes show the same
                    // result wording.
                    case 0:
                        descriptionLabel.Text = Locales.GetText("finish_Status_description_RemoveFailed");
                        break;
                    case 1:
                        descriptionLabel.Text = Locales.GetText("finish_Status_description_RemoveSuccess");
                        break;
                    case 2:
                        descriptionLabel.Text = Locales.GetText("finish_Status_description_ModifyFailed");
                        break;
                    case 3:
                        descriptionLabel.Text = Locales.GetText("finish_Status_description_ModifySuccess");
                        break;
                    case 4:
                        descriptionLabel.Text = Locales.GetText("finish_Status_description_InstallFailed");
                        break;
                    case 5:
                        descriptionLabel.Text = Locales.GetText("finish_Status_description_InstallSuccess");
                        break;
                }

                // The tab control is hidden rather than removed, so its text boxes and buttons
                // stay alive and FeedbackParameters can still read them.
                setupTabControl.Visible = false;
                footerLabel.Visible = false;
            }

            // Update contexts
            if (Directory.Exists(PlugInContext.DallemexFolder) && (processSuccess == 3 || processSuccess == 5))
            {
                // Save context
                PlugInContext.Save();

                // Stop DalleMex Services
                ServiceUtilities.StopAll();

                // Copy license file to DalleMex folder
                string fileFrom = Path.Combine(PlugInContext.SetupFolder, "License\\DalleMex.License.Key.lic");
                // The source path is relative to the setup folder and the target sits directly in
                // the product folder.
                string fileTo = Path.Combine(PlugInContext.DallemexFolder, "DalleMex.License.Key.lic");
                // An existing licence file in the product folder is kept. The copy runs only when
                // the target is missing, and a missing source file throws out of OpenPanel.
                if (!File.Exists(fileTo)) File.Copy(fileFrom, fileTo, true);

                // Copy license info file to DalleMex folder
                fileFrom = Path.Combine(PlugInContext.SetupFolder, "License\\LicenseInfo.exe");
                // The licence info program follows the same rule: it is copied only when it is
                // absent from the product folder.
                fileTo = Path.Combine(PlugInContext.DallemexFolder, "LicenseInfo.exe");
                if (!File.Exists(fileTo)) File.Copy(fileFrom, fileTo, true);

                // Declared outside the try so the finally block can dispose it whether the
                // constructor or the policy call failed.
                EventLog eventLog = null;
                try
                {
                    // The log named here must already exist to be configured. Any failure, such as
                    // missing rights or no such log, is ignored so the finish page still opens.
                    eventLog = new EventLog("LogDalleMex");
                    // Old entries may be overwritten once the log is full, but only entries older
                    // than 7 days.
                    eventLog.ModifyOverflowPolicy(OverflowAction.OverwriteAsNeeded, 7);
                }
                catch { }
                finally
                {
                    try
                    {
                        // Disposal errors are swallowed too, so the finally block cannot replace
                        // an earlier outcome.
                        if (eventLog != null) eventLog.Dispose();
                    }
                    catch { }
                }
            }
            else
            {
                // Only a successful full removal, code 1, cleans up. A failed removal leaves
                // folder, registry and configuration untouched.
                if (processSuccess == 1)
                {
                    // Created even if the folder is missing. Exists is tested before any deletion
                    // and again afterwards for the log entry.
                    DirectoryInfo directory = new DirectoryInfo(PlugInContext.DallemexFolder);
                    // This outer catch covers listing calls such as GetFiles, which sit outside
                    // the per-item handlers.
                    try
                    {
                        if (directory.Exists)
                        {
                            // When the setup folder lies inside the product folder, for example if
                            // setup runs from a subfolder of it, its contents are not deleted.
                            // Only the empty-folder check below still runs. The comparison is
                            // case-insensitive through ToLower.
                            if (!PlugInContext.SetupFolder.ToLower().StartsWith(directory.FullName.ToLower()))
                            {
                                // Only top-level files are listed here. Nested content goes with
                                // the recursive subfolder deletes below.
                                FileInfo[] files = directory.GetFiles();
                                for (int i = 0; i < files.Length; i++)
                                {
                                    try
                                    {
                                        // A file that cannot be deleted, for example because it is
                                        // locked, is skipped so the remaining files are still
                                        // tried.
                                        files[i].Delete();
                                    }
                                    catch { }
                                }
                                DirectoryInfo[] subDirectories = directory.GetDirectories();
                                for (int i = 0; i < subDirectories.Length; i++)
                                {
                                    try
                                    {
                                        // Each subfolder is deleted with its whole contents. A
                                        // failure skips only that subfolder.
                                        subDirectories[i].Delete(true);
                                    }
                                    catch { }
                                }
                            }
                            try
                            {
                                // The non-recursive Delete runs only when nothing is left, so a
                                // partly cleaned folder stays in place.
                                if (directory.GetFiles().Length == 0 && directory.GetDirectories().Length == 0) directory.Delete();
                            }
                            catch { }
                        }
                    }
                    catch { }
                    // Leaves a log entry naming the folder whenever it still exists after the
                    // cleanup attempts.
                    if (directory.Exists) PlugInLogger.Add("setup_RemoveAll_cannotDeleteDalleMexFolder_Exception", directory.FullName);

                    // Remove DalleMex Event log
                    RegistryUtilities.RemoveLocalMachineKey("SYSTEM\\CurrentControlSet\\Services\\Eventlog\\LogDalleMex");
                    // The loop covers the numbered control sets ControlSet000 through
                    // ControlSet009, in addition to CurrentControlSet above.
                    for (int i = 0; i < 10; i++)
                    {
                        // Example: i = 3 gives SYSTEM\ControlSet003\Services\Eventlog\LogDalleMex.
                        // Every index is passed without first checking whether that control set
                        // exists.
                        RegistryUtilities.RemoveLocalMachineKey(string.Format("SYSTEM\\ControlSet00{0}\\Services\\Eventlog\\LogDalleMex", i));
                    }

                    // Remove contexts
                    RegistryUtilities.RemoveAllDalleMex();

                    // Clean Machine configuration
                    cleanMachineConfig();
                }
            }
        }

        /// <summary>
        /// Performs actions before a Panel is closed.
        /// </summary>
        public override void ClosePanel()
        {
        }

        #endregion

        #region Utilities

        /// <summary>
        /// Private utility.
        /// </summary>
        private void cleanMachineConfig()
        {
            // Finds the configuration file of the runtime this process runs on, removes a fixed
            // list of appSettings keys from it and writes it back to the same path.
            try
            {
                // Get machine configuration
                string machineConfigFile = System.Runtime.InteropServices.RuntimeEnvironment.SystemConfigurationFile;

                // Read machine configuration
                System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
                // With no resolver, loading does not fetch any external resources referenced by
                // the file.
                doc.XmlResolver = null;
                // Keeps the existing layout of the machine-wide file when it is saved back.
                doc.PreserveWhitespace = true;
                // The whole method swallows errors. A failure before Save leaves the machine
                // configuration unchanged.
                doc.Load(machineConfigFile);

                // Clean machine configuration from <appSettings>
                System.Xml.XmlNode node;
                // SelectSingleNode removes only the first entry with each key. Further duplicates
                // of the same key stay in the file.
                node = doc.SelectSingleNode("/configuration/appSettings/add[@key='HNConfigurationFile']");
                // Removal goes through the parent node, and a key that is absent returns null and
                // is skipped.
                if (node != null) node.ParentNode.RemoveChild(node);
                node = doc.SelectSingleNode("/configuration/appSettings/add[@key='HNSoapMessageCryptKey']");
                if (node != null) node.ParentNode.RemoveChild(node);
                node = doc.SelectSingleNode("/configuration/appSettings/add[@key='HNHDSUserEncryptKey']");
                if (node != null) node.ParentNode.RemoveChild(node);
                node = doc.SelectSingleNode("/configuration/appSettings/add[@key='Log4DalleMex']");
                if (node != null) node.ParentNode.RemoveChild(node);
                node = doc.SelectSingleNode("/configuration/appSettings/add[@key='HNDocumentConversionTimeoutSeconds']");
                if (node != null) node.ParentNode.RemoveChild(node);
                // Keys are matched by exact, case-sensitive string comparison in XPath, so a key
                // written with different casing is left alone.
                node = doc.SelectSingleNode("/configuration/appSettings/add[@key='HNKTConversionFile']");
                if (node != null) node.ParentNode.RemoveChild(node);
                node = doc.SelectSingleNode("/configuration/appSettings/add[@key='HNCompanyName']");
                if (node != null) node.ParentNode.RemoveChild(node);
                node = doc.SelectSingleNode("/configuration/appSettings/add[@key='HNLicenseMailDefinition']");
                if (node != null) node.ParentNode.RemoveChild(node);
                node = doc.SelectSingleNode("/configuration/appSettings/add[@key='HNLicenseSmtpServerName']");
                if (node != null) node.ParentNode.RemoveChild(node);
                node = doc.SelectSingleNode("/configuration/appSettings/add[@key='HNLicenseMailFrom']");
                if (node != null) node.ParentNode.RemoveChild(node);
                node = doc.SelectSingleNode("/configuration/appSettings/add[@key='HNLicenseMailTo']");
                if (node != null) node.ParentNode.RemoveChild(node);
                // Save below runs even when none of these keys were found, which rewrites the file
                // with unchanged content.
                node = doc.SelectSingleNode("/configuration/appSettings/add[@key='HNLicenseSendReminderMailPublicationsToProcessSize']");
                if (node != null) node.ParentNode.RemoveChild(node);

                // Save machine configuration
                doc.Save(machineConfigFile);
            }
            catch { }
        }

        #endregion

        #region Control Methods

        #region Method InitializeComponent
        /// <summary>
        /// Initializes requiered objects for the Control (generated).
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FinishPanel));
            this.pictureBox = new System.Windows.Forms.PictureBox();
            this.trademarkLabel = new System.Windows.Forms.Label();
            this.descriptionLabel = new System.Windows.Forms.Label();
            this.optInfoConfusionPanel = new System.Windows.Forms.Panel();
            this.optInfoConfusionRadioButton1 = new System.Windows.Forms.RadioButton();
            this.optInfoConfusionRadioButton2 = new System.Windows.Forms.RadioButton();
            this.optInfoConfusionLabel = new System.Windows.Forms.Label();
            this.optInfoCountryTextBox = new System.Windows.Forms.TextBox();
            this.optInfoCountryLabel = new System.Windows.Forms.Label();
            this.setupTabControl = new DalleMex.Setup.PlugIn.Controls.SetupTabControl();
            this.setupTabControlPage1 = new System.Windows.Forms.TabPage();
            this.optInfoCompanyLabel = new System.Windows.Forms.Label();
            this.optInfoCompanyTextBox = new System.Windows.Forms.TextBox();
            this.setupTabControlPage2 = new System.Windows.Forms.TabPage();
            this.guidanceCommentLabel = new System.Windows.Forms.Label();
            this.guidanceEmailLabel = new System.Windows.Forms.Label();
            this.guidancePhoneLabel = new System.Windows.Forms.Label();
            this.guidanceCommentTextBox = new System.Windows.Forms.TextBox();
            this.guidanceEmailTextBox = new System.Windows.Forms.TextBox();
            this.guidancePhoneTextBox = new System.Windows.Forms.TextBox();
            this.guidanceNameTextBox = new System.Windows.Forms.TextBox();
            this.guidanceNameLabel = new System.Windows.Forms.Label();
            this.guidanceDescriptionLabel = new System.Windows.Forms.Label();
            this.setupTabControlPage31 = new System.Windows.Forms.TabPage();
            this.optInfoUsagePanel = new System.Windows.Forms.Panel();
            this.optInfoUsageRadioButton4 = new System.Windows.Forms.RadioButton();
            this.optInfoUsageRadioButton3 = new System.Windows.Forms.RadioButton();
            this.optInfoUsageRadioButton1 = new System.Windows.Forms.RadioButton();
            this.optInfoUsageRadioButton2 = new System.Windows.Forms.RadioButton();
            this.optInfoUseLabel = new System.Windows.Forms.Label();
            this.optInfoUsageLabel = new System.Windows.Forms.Label();
            this.optInfoUsePanel = new System.Windows.Forms.Panel();
            this.optInfoUseRadioButton1 = new System.Windows.Forms.RadioButton();
            this.optInfoUseRadioButton2 = new System.Windows.Forms.RadioButton();
            this.setupTabControlPage32 = new System.Windows.Forms.TabPage();
            this.uninstallReasonRadioButton7 = new System.Windows.Forms.RadioButton();
            this.uninstallReasonRadioButton6 = new System.Windows.Forms.RadioButton();
            this.uninstallReasonRadioButton5 = new System.Windows.Forms.RadioButton();
            this.uninstallReasonRadioButton4 = new System.Windows.Forms.RadioButton();
            this.uninstallReasonRadioButton3 = new System.Windows.Forms.RadioButton();
            this.uninstallReasonRadioButton2 = new System.Windows.Forms.RadioButton();
            this.uninstallReasonRadioButton1 = new System.Windows.Forms.RadioButton();
            this.setupTabControlPage99 = new System.Windows.Forms.TabPage();
            this.installStatusLogTextBox = new System.Windows.Forms.TextBox();
            this.installStatusDescriptionlabel = new System.Windows.Forms.Label();
            this.footerLabel = new System.Windows.Forms.Label();
            this.setupPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox)).BeginInit();
            this.optInfoConfusionPanel.SuspendLayout();
            this.setupTabControl.SuspendLayout();
            this.setupTabControlPage1.SuspendLayout();
            this.setupTabControlPage2.SuspendLayout();
            this.setupTabControlPage31.SuspendLayout();
            this.optInfoUsagePanel.SuspendLayout();
            this.optInfoUsePanel.SuspendLayout();
            this.setupTabControlPage32.SuspendLayout();
            this.setupTabControlPage99.SuspendLayout();
            this.SuspendLayout();
            // 
            // setupPanel
            // 
            this.setupPanel.BackColor = System.Drawing.Color.Transparent;
            this.setupPanel.Controls.Add(this.footerLabel);
            this.setupPanel.Controls.Add(this.setupTabControl);
            this.setupPanel.Controls.Add(this.trademarkLabel);
            this.setupPanel.Controls.Add(this.pictureBox);
            this.setupPanel.Controls.Add(this.descriptionLabel);
            // 
            // pictureBox
            // 
            this.pictureBox.BackColor = System.Drawing.Color.Transparent;
            this.pictureBox.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox.Image")));
            this.pictureBox.Location = new System.Drawing.Point(35, 27);
            this.pictureBox.Name = "pictureBox";
            this.pictureBox.Size = new System.Drawing.Size(199, 49);
            this.pictureBox.TabIndex = 13;
            this.pictureBox.TabStop = false;
            // 
            // trademarkLabel
            // 
            this.trademarkLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.trademarkLabel.Font = new System.Drawing.Font("Tahoma", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.trademarkLabel.Location = new System.Drawing.Point(240, 27);
            this.trademarkLabel.Name = "trademarkLabel";
            this.trademarkLabel.Size = new System.Drawing.Size(328, 49);
            this.trademarkLabel.TabIndex = 14;
            this.trademarkLabel.Text = resources.GetString("trademarkLabel.Text");
            this.trademarkLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // descriptionLabel
            // 
            this.descriptionLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.descriptionLabel.Location = new System.Drawing.Point(32, 105);
            this.descriptionLabel.Name = "descriptionLabel";
            this.descriptionLabel.Size = new System.Drawing.Size(540, 29);
            this.descriptionLabel.TabIndex = 18;
            this.descriptionLabel.Text = "Please help our Quality Assurance process by providing the following information" +
                ".\r\nDon’t worry: We guarantee your anonymity!";
            // 
            // optInfoConfusionPanel
            // 
            this.optInfoConfusionPanel.Controls.Add(this.optInfoConfusionRadioButton1);
            this.optInfoConfusionPanel.Controls.Add(this.optInfoConfusionRadioButton2);
            this.optInfoConfusionPanel.Location = new System.Drawing.Point(268, 101);
            this.optInfoConfusionPanel.Name = "optInfoConfusionPanel";
            this.optInfoConfusionPanel.Size = new System.Drawing.Size(133, 22);
            this.optInfoConfusionPanel.TabIndex = 9;
            // 
            // optInfoConfusionRadioButton1
            // 
            this.optInfoConfusionRadioButton1.AutoSize = true;
            this.optInfoConfusionRadioButton1.Location = new System.Drawing.Point(3, 2);
            this.optInfoConfusionRadioButton1.Name = "optInfoConfusionRadioButton1";
            this.optInfoConfusionRadioButton1.Size = new System.Drawing.Size(43, 17);
            this.optInfoConfusionRadioButton1.TabIndex = 4;
            this.optInfoConfusionRadioButton1.TabStop = true;
            this.optInfoConfusionRadioButton1.Text = "Yes";
            this.optInfoConfusionRadioButton1.UseVisualStyleBackColor = true;
            // 
            // optInfoConfusionRadioButton2
            // 
            this.optInfoConfusionRadioButton2.AutoSize = true;
            this.optInfoConfusionRadioButton2.Location = new System.Drawing.Point(58, 2);
            this.optInfoConfusionRadioButton2.Name = "optInfoConfusionRadioButton2";
            this.optInfoConfusionRadioButton2.Size = new System.Drawing.Size(39, 17);
            this.optInfoConfusionRadioButton2.TabIndex = 5;
            this.optInfoConfusionRadioButton2.TabStop = true;
            this.optInfoConfusionRadioButton2.Text = "No";
            this.optInfoConfusionRadioButton2.UseVisualStyleBackColor = true;
            // 
            // optInfoConfusionLabel
            // 
            this.optInfoConfusionLabel.AutoSize = true;
            this.optInfoConfusionLabel.Location = new System.Drawing.Point(6, 105);
            this.optInfoConfusionLabel.Name = "optInfoConfusionLabel";
            this.optInfoConfusionLabel.Size = new System.Drawing.Size(228, 13);
            this.optInfoConfusionLabel.TabIndex = 8;
            this.optInfoConfusionLabel.Text = "Did you find the installation process confusing?";
            // 
            // optInfoCountryTextBox
            // 
            this.optInfoCountryTextBox.Location = new System.Drawing.Point(120, 10);
            this.optInfoCountryTextBox.Name = "optInfoCountryTextBox";
            this.optInfoCountryTextBox.Size = new System.Drawing.Size(130, 20);
            this.optInfoCountryTextBox.TabIndex = 2;
            // 
            // optInfoCountryLabel
            // 
            this.optInfoCountryLabel.AutoSize = true;
            this.optInfoCountryLabel.Location = new System.Drawing.Point(6, 13);
            this.optInfoCountryLabel.Name = "optInfoCountryLabel";
            this.optInfoCountryLabel.Size = new System.Drawing.Size(43, 13);
            this.optInfoCountryLabel.TabIndex = 0;
            this.optInfoCountryLabel.Text = "Country";
            // 
            // setupTabControl
            // 
            this.setupTabControl.BorderColor = System.Drawing.Color.Black;
            this.setupTabControl.Controls.Add(this.setupTabControlPage1);
            this.setupTabControl.Controls.Add(this.setupTabControlPage2);
            this.setupTabControl.Controls.Add(this.setupTabControlPage31);
            this.setupTabControl.Controls.Add(this.setupTabControlPage32);
            this.setupTabControl.Controls.Add(this.setupTabControlPage99);
            this.setupTabControl.Location = new System.Drawing.Point(35, 137);
            this.setupTabControl.Name = "setupTabControl";
            this.setupTabControl.SelectedIndex = 0;
            this.setupTabControl.Size = new System.Drawing.Size(541, 190);
            this.setupTabControl.TabBackgroundColor = System.Drawing.Color.White;
            this.setupTabControl.TabBackgroundImage = ((System.Drawing.Image)(resources.GetObject("setupTabControl.TabBackgroundImage")));
            this.setupTabControl.TabIndex = 1;
            // 
            // setupTabControlPage1
            // 
            this.setupTabControlPage1.Controls.Add(this.optInfoCompanyLabel);
            this.setupTabControlPage1.Controls.Add(this.optInfoCompanyTextBox);
            this.setupTabControlPage1.Controls.Add(this.optInfoConfusionLabel);
            this.setupTabControlPage1.Controls.Add(this.optInfoConfusionPanel);
            this.setupTabControlPage1.Controls.Add(this.optInfoCountryLabel);
            this.setupTabControlPage1.Controls.Add(this.optInfoCountryTextBox);
            this.setupTabControlPage1.Location = new System.Drawing.Point(4, 25);
            this.setupTabControlPage1.Name = "setupTabControlPage1";
            this.setupTabControlPage1.Padding = new System.Windows.Forms.Padding(3);
            this.setupTabControlPage1.Size = new System.Drawing.Size(533, 161);
            this.setupTabControlPage1.TabIndex = 1;
            this.setupTabControlPage1.Text = "Optional info";
            this.setupTabControlPage1.UseVisualStyleBackColor = true;
            // 
            // optInfoCompanyLabel
            // 
            this.optInfoCompanyLabel.AutoSize = true;
            this.optInfoCompanyLabel.Location = new System.Drawing.Point(6, 39);
            this.optInfoCompanyLabel.Name = "optInfoCompanyLabel";
            this.optInfoCompanyLabel.Size = new System.Drawing.Size(51, 13);
            this.optInfoCompanyLabel.TabIndex = 11;
            this.optInfoCompanyLabel.Text = "Company";
            // 
            // optInfoCompanyTextBox
            // 
            this.optInfoCompanyTextBox.Location = new System.Drawing.Point(120, 36);
            this.optInfoCompanyTextBox.Name = "optInfoCompanyTextBox";
            this.optInfoCompanyTextBox.Size = new System.Drawing.Size(130, 20);
            this.optInfoCompanyTextBox.TabIndex = 3;
            // 
            // setupTabControlPage2
            // 
            this.setupTabControlPage2.Controls.Add(this.guidanceCommentLabel);
            this.setupTabControlPage2.Controls.Add(this.guidanceEmailLabel);
            this.setupTabControlPage2.Controls.Add(this.guidancePhoneLabel);
            this.setupTabControlPage2.Controls.Add(this.guidanceCommentTextBox);
            this.setupTabControlPage2.Controls.Add(this.guidanceEmailTextBox);
            this.setupTabControlPage2.Controls.Add(this.guidancePhoneTextBox);
            this.setupTabControlPage2.Controls.Add(this.guidanceNameTextBox);
            this.setupTabControlPage2.Controls.Add(this.guidanceNameLabel);
            this.setupTabControlPage2.Controls.Add(this.guidanceDescriptionLabel);
            this.setupTabControlPage2.Location = new System.Drawing.Point(4, 25);
            this.setupTabControlPage2.Name = "setupTabControlPage2";
            this.setupTabControlPage2.Size = new System.Drawing.Size(533, 161);
            this.setupTabControlPage2.TabIndex = 2;
            this.setupTabControlPage2.Text = "Guidance";
            this.setupTabControlPage2.UseVisualStyleBackColor = true;
            // 
            // guidanceCommentLabel
            // 
            this.guidanceCommentLabel.AutoSize = true;
            this.guidanceCommentLabel.Location = new System.Drawing.Point(3, 115);
            this.guidanceCommentLabel.Name = "guidanceCommentLabel";
            this.guidanceCommentLabel.Size = new System.Drawing.Size(51, 13);
            this.guidanceCommentLabel.TabIndex = 8;
            this.guidanceCommentLabel.Text = "Comment";
            // 
            // guidanceEmailLabel
            // 
            this.guidanceEmailLabel.AutoSize = true;
            this.guidanceEmailLabel.Location = new System.Drawing.Point(3, 89);
            this.guidanceEmailLabel.Name = "guidanceEmailLabel";
            this.guidanceEmailLabel.Size = new System.Drawing.Size(72, 13);
            this.guidanceEmailLabel.TabIndex = 7;
            this.guidanceEmailLabel.Text = "Email address";
            // 
            // guidancePhoneLabel
            // 
            this.guidancePhoneLabel.AutoSize = true;
            this.guidancePhoneLabel.Location = new System.Drawing.Point(3, 63);
            this.guidancePhoneLabel.Name = "guidancePhoneLabel";
            this.guidancePhoneLabel.Size = new System.Drawing.Size(96, 13);
            this.guidancePhoneLabel.TabIndex = 6;
            this.guidancePhoneLabel.Text = "Telephone number";
            // 
            // guidanceCommentTextBox
            // 
            this.guidanceCommentTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.guidanceCommentTextBox.Location = new System.Drawing.Point(120, 112);
            this.guidanceCommentTextBox.Multiline = true;
            this.guidanceCommentTextBox.Name = "guidanceCommentTextBox";
            this.guidanceCommentTextBox.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.guidanceCommentTextBox.Size = new System.Drawing.Size(410, 46);
            this.guidanceCommentTextBox.TabIndex = 5;
            this.guidanceCommentTextBox.Text = "line 1\r\nline 2\r\nline 3\r\nline 4";
            // 
            // guidanceEmailTextBox
            // 
            this.guidanceEmailTextBox.Location = new System.Drawing.Point(120, 86);
            this.guidanceEmailTextBox.Name = "guidanceEmailTextBox";
            this.guidanceEmailTextBox.Size = new System.Drawing.Size(130, 20);
            this.guidanceEmailTextBox.TabIndex = 4;
            // 
            // guidancePhoneTextBox
            // 
            this.guidancePhoneTextBox.Location = new System.Drawing.Point(120, 60);
            this.guidancePhoneTextBox.Name = "guidancePhoneTextBox";
            this.guidancePhoneTextBox.Size = new System.Drawing.Size(130, 20);
            this.guidancePhoneTextBox.TabIndex = 3;
            // 
            // guidanceNameTextBox
            // 
            this.guidanceNameTextBox.Location = new System.Drawing.Point(120, 34);
            this.guidanceNameTextBox.Name = "guidanceNameTextBox";
            this.guidanceNameTextBox.Size = new System.Drawing.Size(130, 20);
            this.guidanceNameTextBox.TabIndex = 2;
            // 
            // guidanceNameLabel
            // 
            this.guidanceNameLabel.AutoSize = true;
            this.guidanceNameLabel.Location = new System.Drawing.Point(3, 37);
            this.guidanceNameLabel.Name = "guidanceNameLabel";
            this.guidanceNameLabel.Size = new System.Drawing.Size(35, 13);
            this.guidanceNameLabel.TabIndex = 1;
            this.guidanceNameLabel.Text = "Name";
            // 
            // guidanceDescriptionLabel
            // 
            this.guidanceDescriptionLabel.AutoSize = true;
            this.guidanceDescriptionLabel.Location = new System.Drawing.Point(3, 9);
            this.guidanceDescriptionLabel.Name = "guidanceDescriptionLabel";
            this.guidanceDescriptionLabel.Size = new System.Drawing.Size(452, 13);
            this.guidanceDescriptionLabel.TabIndex = 0;
            this.guidanceDescriptionLabel.Text = "I’d like a bit of free guidance from a Lorriria solution engineer! Here is my con" +
                "tact information:";
            // 
            // setupTabControlPage31
            // 
            this.setupTabControlPage31.Controls.Add(this.optInfoUsagePanel);
            this.setupTabControlPage31.Controls.Add(this.optInfoUseLabel);
            this.setupTabControlPage31.Controls.Add(this.optInfoUsageLabel);
            this.setupTabControlPage31.Controls.Add(this.optInfoUsePanel);
            this.setupTabControlPage31.Location = new System.Drawing.Point(4, 25);
            this.setupTabControlPage31.Name = "setupTabControlPage31";
            this.setupTabControlPage31.Size = new System.Drawing.Size(533, 161);
            this.setupTabControlPage31.TabIndex = 4;
            this.setupTabControlPage31.Text = "Reason for install";
            this.setupTabControlPage31.UseVisualStyleBackColor = true;
            // 
            // optInfoUsagePanel
            // 
            this.optInfoUsagePanel.Controls.Add(this.optInfoUsageRadioButton4);
            this.optInfoUsagePanel.Controls.Add(this.optInfoUsageRadioButton3);
            this.optInfoUsagePanel.Controls.Add(this.optInfoUsageRadioButton1);
            this.optInfoUsagePanel.Controls.Add(this.optInfoUsageRadioButton2);
            this.optInfoUsagePanel.Location = new System.Drawing.Point(120, 34);
            this.optInfoUsagePanel.Name = "optInfoUsagePanel";
            this.optInfoUsagePanel.Size = new System.Drawing.Size(407, 22);
            this.optInfoUsagePanel.TabIndex = 11;
            // 
            // optInfoUsageRadioButton4
            // 
            this.optInfoUsageRadioButton4.AutoSize = true;
            this.optInfoUsageRadioButton4.Location = new System.Drawing.Point(321, 3);
            this.optInfoUsageRadioButton4.Name = "optInfoUsageRadioButton4";
            this.optInfoUsageRadioButton4.Size = new System.Drawing.Size(55, 17);
            this.optInfoUsageRadioButton4.TabIndex = 7;
            this.optInfoUsageRadioButton4.TabStop = true;
            this.optInfoUsageRadioButton4.Text = "Future";
            this.optInfoUsageRadioButton4.UseVisualStyleBackColor = true;
            // 
            // optInfoUsageRadioButton3
            // 
            this.optInfoUsageRadioButton3.AutoSize = true;
            this.optInfoUsageRadioButton3.Location = new System.Drawing.Point(210, 3);
            this.optInfoUsageRadioButton3.Name = "optInfoUsageRadioButton3";
            this.optInfoUsageRadioButton3.Size = new System.Drawing.Size(105, 17);
            this.optInfoUsageRadioButton3.TabIndex = 6;
            this.optInfoUsageRadioButton3.TabStop = true;
            this.optInfoUsageRadioButton3.Text = "Within the month";
            this.optInfoUsageRadioButton3.UseVisualStyleBackColor = true;
            // 
            // optInfoUsageRadioButton1
            // 
            this.optInfoUsageRadioButton1.AutoSize = true;
            this.optInfoUsageRadioButton1.Location = new System.Drawing.Point(3, 3);
            this.optInfoUsageRadioButton1.Name = "optInfoUsageRadioButton1";
            this.optInfoUsageRadioButton1.Size = new System.Drawing.Size(74, 17);
            this.optInfoUsageRadioButton1.TabIndex = 4;
            this.optInfoUsageRadioButton1.TabStop = true;
            this.optInfoUsageRadioButton1.Text = "Immediatly";
            this.optInfoUsageRadioButton1.UseVisualStyleBackColor = true;
            // 
            // optInfoUsageRadioButton2
            // 
            this.optInfoUsageRadioButton2.AutoSize = true;
            this.optInfoUsageRadioButton2.Location = new System.Drawing.Point(83, 3);
            this.optInfoUsageRadioButton2.Name = "optInfoUsageRadioButton2";
            this.optInfoUsageRadioButton2.Size = new System.Drawing.Size(121, 17);
            this.optInfoUsageRadioButton2.TabIndex = 5;
            this.optInfoUsageRadioButton2.TabStop = true;
            this.optInfoUsageRadioButton2.Text = "Within next 2 weeks";
            this.optInfoUsageRadioButton2.UseVisualStyleBackColor = true;
            // 
            // optInfoUseLabel
            // 
            this.optInfoUseLabel.AutoSize = true;
            this.optInfoUseLabel.Location = new System.Drawing.Point(6, 13);
            this.optInfoUseLabel.Name = "optInfoUseLabel";
            this.optInfoUseLabel.Size = new System.Drawing.Size(26, 13);
            this.optInfoUseLabel.TabIndex = 8;
            this.optInfoUseLabel.Text = "Use";
            // 
            // optInfoUsageLabel
            // 
            this.optInfoUsageLabel.AutoSize = true;
            this.optInfoUsageLabel.Location = new System.Drawing.Point(6, 39);
            this.optInfoUsageLabel.Name = "optInfoUsageLabel";
            this.optInfoUsageLabel.Size = new System.Drawing.Size(86, 13);
            this.optInfoUsageLabel.TabIndex = 10;
            this.optInfoUsageLabel.Text = "Usage timeframe";
            // 
            // optInfoUsePanel
            // 
            this.optInfoUsePanel.Controls.Add(this.optInfoUseRadioButton1);
            this.optInfoUsePanel.Controls.Add(this.optInfoUseRadioButton2);
            this.optInfoUsePanel.Location = new System.Drawing.Point(120, 8);
            this.optInfoUsePanel.Name = "optInfoUsePanel";
            this.optInfoUsePanel.Size = new System.Drawing.Size(407, 22);
            this.optInfoUsePanel.TabIndex = 9;
            // 
            // optInfoUseRadioButton1
            // 
            this.optInfoUseRadioButton1.AutoSize = true;
            this.optInfoUseRadioButton1.Location = new System.Drawing.Point(3, 3);
            this.optInfoUseRadioButton1.Name = "optInfoUseRadioButton1";
            this.optInfoUseRadioButton1.Size = new System.Drawing.Size(46, 17);
            this.optInfoUseRadioButton1.TabIndex = 2;
            this.optInfoUseRadioButton1.TabStop = true;
            this.optInfoUseRadioButton1.Text = "Test";
            this.optInfoUseRadioButton1.UseVisualStyleBackColor = true;
            // 
            // optInfoUseRadioButton2
            // 
            this.optInfoUseRadioButton2.AutoSize = true;
            this.optInfoUseRadioButton2.Location = new System.Drawing.Point(55, 3);
            this.optInfoUseRadioButton2.Name = "optInfoUseRadioButton2";
            this.optInfoUseRadioButton2.Size = new System.Drawing.Size(76, 17);
            this.optInfoUseRadioButton2.TabIndex = 3;
            this.optInfoUseRadioButton2.TabStop = true;
            this.optInfoUseRadioButton2.Text = "Production";
            this.optInfoUseRadioButton2.UseVisualStyleBackColor = true;
            // 
            // setupTabControlPage32
            // 
            this.setupTabControlPage32.Controls.Add(this.uninstallReasonRadioButton7);
            this.setupTabControlPage32.Controls.Add(this.uninstallReasonRadioButton6);
            this.setupTabControlPage32.Controls.Add(this.uninstallReasonRadioButton5);
            this.setupTabControlPage32.Controls.Add(this.uninstallReasonRadioButton4);
            this.setupTabControlPage32.Controls.Add(this.uninstallReasonRadioButton3);
            this.setupTabControlPage32.Controls.Add(this.uninstallReasonRadioButton2);
            this.setupTabControlPage32.Controls.Add(this.uninstallReasonRadioButton1);
            this.setupTabControlPage32.Location = new System.Drawing.Point(4, 25);
            this.setupTabControlPage32.Name = "setupTabControlPage32";
            this.setupTabControlPage32.Size = new System.Drawing.Size(533, 161);
            this.setupTabControlPage32.TabIndex = 3;
            this.setupTabControlPage32.Text = "Reason for uninstall";
            this.setupTabControlPage32.UseVisualStyleBackColor = true;
            // 
            // uninstallReasonRadioButton7
            // 
            this.uninstallReasonRadioButton7.AutoSize = true;
            this.uninstallReasonRadioButton7.Location = new System.Drawing.Point(3, 123);
            this.uninstallReasonRadioButton7.Margin = new System.Windows.Forms.Padding(1);
            this.uninstallReasonRadioButton7.Name = "uninstallReasonRadioButton7";
            this.uninstallReasonRadioButton7.Size = new System.Drawing.Size(85, 17);
            this.uninstallReasonRadioButton7.TabIndex = 8;
            this.uninstallReasonRadioButton7.Text = "radioButton1";
            this.uninstallReasonRadioButton7.UseVisualStyleBackColor = true;
            // 
            // uninstallReasonRadioButton6
            // 
            this.uninstallReasonRadioButton6.AutoSize = true;
            this.uninstallReasonRadioButton6.Location = new System.Drawing.Point(3, 104);
            this.uninstallReasonRadioButton6.Margin = new System.Windows.Forms.Padding(1);
            this.uninstallReasonRadioButton6.Name = "uninstallReasonRadioButton6";
            this.uninstallReasonRadioButton6.Size = new System.Drawing.Size(85, 17);
            this.uninstallReasonRadioButton6.TabIndex = 7;
            this.uninstallReasonRadioButton6.Text = "radioButton1";
            this.uninstallReasonRadioButton6.UseVisualStyleBackColor = true;
            // 
            // uninstallReasonRadioButton5
            // 
            this.uninstallReasonRadioButton5.AutoSize = true;
            this.uninstallReasonRadioButton5.Location = new System.Drawing.Point(3, 85);
            this.uninstallReasonRadioButton5.Margin = new System.Windows.Forms.Padding(1);
            this.uninstallReasonRadioButton5.Name = "uninstallReasonRadioButton5";
            this.uninstallReasonRadioButton5.Size = new System.Drawing.Size(85, 17);
            this.uninstallReasonRadioButton5.TabIndex = 6;
            this.uninstallReasonRadioButton5.Text = "radioButton1";
            this.uninstallReasonRadioButton5.UseVisualStyleBackColor = true;
            // 
            // uninstallReasonRadioButton4
            // 
            this.uninstallReasonRadioButton4.AutoSize = true;
            this.uninstallReasonRadioButton4.Location = new System.Drawing.Point(3, 66);
            this.uninstallReasonRadioButton4.Margin = new System.Windows.Forms.Padding(1);
            this.uninstallReasonRadioButton4.Name = "uninstallReasonRadioButton4";
            this.uninstallReasonRadioButton4.Size = new System.Drawing.Size(85, 17);
            this.uninstallReasonRadioButton4.TabIndex = 5;
            this.uninstallReasonRadioButton4.Text = "radioButton1";
            this.uninstallReasonRadioButton4.UseVisualStyleBackColor = true;
            // 
            // uninstallReasonRadioButton3
            // 
            this.uninstallReasonRadioButton3.AutoSize = true;
            this.uninstallReasonRadioButton3.Location = new System.Drawing.Point(3, 47);
            this.uninstallReasonRadioButton3.Margin = new System.Windows.Forms.Padding(1);
            this.uninstallReasonRadioButton3.Name = "uninstallReasonRadioButton3";
            this.uninstallReasonRadioButton3.Size = new System.Drawing.Size(85, 17);
            this.uninstallReasonRadioButton3.TabIndex = 4;
            this.uninstallReasonRadioButton3.Text = "radioButton1";
            this.uninstallReasonRadioButton3.UseVisualStyleBackColor = true;
            // 
            // uninstallReasonRadioButton2
            // 
            this.uninstallReasonRadioButton2.AutoSize = true;
            this.uninstallReasonRadioButton2.Location = new System.Drawing.Point(3, 28);
            this.uninstallReasonRadioButton2.Margin = new System.Windows.Forms.Padding(1);
            this.uninstallReasonRadioButton2.Name = "uninstallReasonRadioButton2";
            this.uninstallReasonRadioButton2.Size = new System.Drawing.Size(85, 17);
            this.uninstallReasonRadioButton2.TabIndex = 3;
            this.uninstallReasonRadioButton2.Text = "radioButton1";
            this.uninstallReasonRadioButton2.UseVisualStyleBackColor = true;
            // 
            // uninstallReasonRadioButton1
            // 
            this.uninstallReasonRadioButton1.AutoSize = true;
            this.uninstallReasonRadioButton1.Checked = true;
            this.uninstallReasonRadioButton1.Location = new System.Drawing.Point(3, 9);
            this.uninstallReasonRadioButton1.Margin = new System.Windows.Forms.Padding(1);
            this.uninstallReasonRadioButton1.Name = "uninstallReasonRadioButton1";
            this.uninstallReasonRadioButton1.Size = new System.Drawing.Size(85, 17);
            this.uninstallReasonRadioButton1.TabIndex = 2;
            this.uninstallReasonRadioButton1.TabStop = true;
            this.uninstallReasonRadioButton1.Text = "radioButton1";
            this.uninstallReasonRadioButton1.UseVisualStyleBackColor = true;
            // 
            // setupTabControlPage99
            // 
            this.setupTabControlPage99.Controls.Add(this.installStatusLogTextBox);
            this.setupTabControlPage99.Controls.Add(this.installStatusDescriptionlabel);
            this.setupTabControlPage99.Location = new System.Drawing.Point(4, 25);
            this.setupTabControlPage99.Name = "setupTabControlPage99";
            this.setupTabControlPage99.Padding = new System.Windows.Forms.Padding(3);
            this.setupTabControlPage99.Size = new System.Drawing.Size(533, 161);
            this.setupTabControlPage99.TabIndex = 0;
            this.setupTabControlPage99.Text = "Install status";
            this.setupTabControlPage99.UseVisualStyleBackColor = true;
            // 
            // installStatusLogTextBox
            // 
            this.installStatusLogTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.installStatusLogTextBox.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.installStatusLogTextBox.Location = new System.Drawing.Point(3, 25);
            this.installStatusLogTextBox.Multiline = true;
            this.installStatusLogTextBox.Name = "installStatusLogTextBox";
            this.installStatusLogTextBox.ReadOnly = true;
            this.installStatusLogTextBox.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.installStatusLogTextBox.Size = new System.Drawing.Size(524, 133);
            this.installStatusLogTextBox.TabIndex = 1;
            // 
            // installStatusDescriptionlabel
            // 
            this.installStatusDescriptionlabel.AutoSize = true;
            this.installStatusDescriptionlabel.Location = new System.Drawing.Point(3, 9);
            this.installStatusDescriptionlabel.Name = "installStatusDescriptionlabel";
            this.installStatusDescriptionlabel.Size = new System.Drawing.Size(33, 13);
            this.installStatusDescriptionlabel.TabIndex = 0;
            this.installStatusDescriptionlabel.Text = "Hurra";
            // 
            // footerLabel
            // 
            this.footerLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.footerLabel.Location = new System.Drawing.Point(35, 330);
            this.footerLabel.Name = "footerLabel";
            this.footerLabel.Size = new System.Drawing.Size(540, 56);
            this.footerLabel.TabIndex = 21;
            this.footerLabel.Text = resources.GetString("footerLabel.Text");
            this.footerLabel.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
            // 
            // FinishPanel
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.Transparent;
            this.Name = "FinishPanel";
            this.setupPanel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox)).EndInit();
            this.optInfoConfusionPanel.ResumeLayout(false);
            this.optInfoConfusionPanel.PerformLayout();
            this.setupTabControl.ResumeLayout(false);
            this.setupTabControlPage1.ResumeLayout(false);
            this.setupTabControlPage1.PerformLayout();
            this.setupTabControlPage2.ResumeLayout(false);
            this.setupTabControlPage2.PerformLayout();
            this.setupTabControlPage31.ResumeLayout(false);
            this.setupTabControlPage31.PerformLayout();
            this.optInfoUsagePanel.ResumeLayout(false);
            this.optInfoUsagePanel.PerformLayout();
            this.optInfoUsePanel.ResumeLayout(false);
            this.optInfoUsePanel.PerformLayout();
            this.setupTabControlPage32.ResumeLayout(false);
            this.setupTabControlPage32.PerformLayout();
            this.setupTabControlPage99.ResumeLayout(false);
            this.setupTabControlPage99.PerformLayout();
            this.ResumeLayout(false);

        }
        #endregion
        private System.Windows.Forms.PictureBox pictureBox;
        private System.Windows.Forms.Label trademarkLabel;
        private System.Windows.Forms.Label descriptionLabel;
        private System.Windows.Forms.Label optInfoCountryLabel;
        /// <summary>
        /// Receives focus when the feedback form opens.
        /// </summary>
        private System.Windows.Forms.TextBox optInfoCountryTextBox;
        private System.Windows.Forms.Panel optInfoConfusionPanel;
        private System.Windows.Forms.RadioButton optInfoConfusionRadioButton1;
        private System.Windows.Forms.RadioButton optInfoConfusionRadioButton2;
        private System.Windows.Forms.Label optInfoConfusionLabel;
        /// <summary>
        /// The plug-in's own tab control type. OpenPanel removes one of its pages by index, or
        /// hides it when feedback is off.
        /// </summary>
        private PlugIn.Controls.SetupTabControl setupTabControl;
        /// <summary>
        /// The only page whose title OpenPanel chooses from the removal flag. The other page titles
        /// use fixed keys.
        /// </summary>
        private System.Windows.Forms.TabPage setupTabControlPage99;
        private System.Windows.Forms.TabPage setupTabControlPage1;
        private System.Windows.Forms.TabPage setupTabControlPage2;
        private System.Windows.Forms.TextBox guidancePhoneTextBox;
        private System.Windows.Forms.TextBox guidanceNameTextBox;
        private System.Windows.Forms.Label guidanceNameLabel;
        private System.Windows.Forms.Label guidanceDescriptionLabel;
        private System.Windows.Forms.Label guidanceCommentLabel;
        private System.Windows.Forms.Label guidanceEmailLabel;
        private System.Windows.Forms.Label guidancePhoneLabel;
        /// <summary>
        /// Multiline box that starts with the designer's four sample lines.
        /// </summary>
        private System.Windows.Forms.TextBox guidanceCommentTextBox;
        private System.Windows.Forms.TextBox guidanceEmailTextBox;
        private System.Windows.Forms.Label footerLabel;
        private System.Windows.Forms.Label installStatusDescriptionlabel;
        /// <summary>
        /// Read-only box filled from PlugInLogger.Log and sent back as InstallLog.
        /// </summary>
        private System.Windows.Forms.TextBox installStatusLogTextBox;
        /// <summary>
        /// Uninstall reason page, removed for codes 2 to 5.
        /// </summary>
        private System.Windows.Forms.TabPage setupTabControlPage32;
        private System.Windows.Forms.RadioButton uninstallReasonRadioButton7;
        private System.Windows.Forms.RadioButton uninstallReasonRadioButton6;
        private System.Windows.Forms.RadioButton uninstallReasonRadioButton5;
        private System.Windows.Forms.RadioButton uninstallReasonRadioButton4;
        private System.Windows.Forms.RadioButton uninstallReasonRadioButton3;
        private System.Windows.Forms.RadioButton uninstallReasonRadioButton2;
        /// <summary>
        /// The only control checked in the designer.
        /// </summary>
        private System.Windows.Forms.RadioButton uninstallReasonRadioButton1;
        /// <summary>
        /// Install reason page holding the UsageMode and UsageTimeframe buttons, removed for codes
        /// 0 and 1.
        /// </summary>
        private System.Windows.Forms.TabPage setupTabControlPage31;
        private System.Windows.Forms.Panel optInfoUsagePanel;
        private System.Windows.Forms.RadioButton optInfoUsageRadioButton4;
        private System.Windows.Forms.RadioButton optInfoUsageRadioButton3;
        private System.Windows.Forms.RadioButton optInfoUsageRadioButton1;
        private System.Windows.Forms.RadioButton optInfoUsageRadioButton2;
        private System.Windows.Forms.Label optInfoUseLabel;
        private System.Windows.Forms.Label optInfoUsageLabel;
        private System.Windows.Forms.Panel optInfoUsePanel;
        private System.Windows.Forms.RadioButton optInfoUseRadioButton1;
        private System.Windows.Forms.RadioButton optInfoUseRadioButton2;
        private System.Windows.Forms.Label optInfoCompanyLabel;
        private System.Windows.Forms.TextBox optInfoCompanyTextBox;

        #endregion

        #endregion
    }

    #endregion
}
