/*
 * Checks the machine against the requirements of the plug-ins chosen for install, lists any that
 * are unmet in the panel and reports the outcome through one of two events. CheckRequirements
 * reads each requirement string, which is either a single token or a '|'-separated set of
 * alternatives, and maps known tokens to a Requirements property and a localized failure text. It
 * collects the texts in the static centerMessage field, then calls updateRequirements to show them
 * on the UI thread. After that it raises exactly one of the two events.
 */
using System;
using System.Collections.Specialized;
using System.Windows.Forms;

namespace DalleMex.Setup.PlugIn.Controls {
    public partial class RequirementsPanel: UserControl {
        /// <summary>
        /// Because the field is static, every RequirementsPanel instance shares it. Each
        /// CheckRequirements call clears it before building a new message.
        /// </summary>
        private static string centerMessage = "";

        /// <summary>
        /// Until CheckRequirements runs, the panel shows only the intro header. This matches the
        /// empty-message state that updateRequirements restores.
        /// </summary>
        public RequirementsPanel() {
            InitializeComponent();
            headerLabel.Text = Locales.GetText("intro_requirements_header");
            centerLabel.Text = "";
            footerLabel.Text = "";
        }

        public void CheckRequirements() {
            // Each entry is either a single token such as "iis" or a set of alternatives such as
            // "winXP|win7".
            StringCollection requirements = PlugInContext.PlugIns.PreCheckedPlugInsToInstall.AllRequirements;

            // This is set only when a non-empty failure text is appended. A failure whose
            // localized text is empty is therefore neither shown nor counted.
            bool requirementsFailed = false;
            centerMessage = "";

            for (int i = 0, n = requirements.Count; i < n; i++) {
                string message = null;

                // A '|' marks alternatives, and any one of them passing satisfies the whole entry.
                if (requirements[i].IndexOf('|') > -1) {
                    string[] multiRequirements = requirements[i].Split('|');

                    bool success = false;

                    for (int j = 0, o = multiRequirements.Length; j < o; j++) {
                        // Tokens are trimmed here, so "winXP | win7" also matches. The
                        // single-token branch below does no trimming.
                        switch (multiRequirements[j].Trim()) {
                            case "winXP": {
                                    success = Requirements.IsWinXP; if (!success) message = Locales.GetText("intro_requirements_failure_winXP"); break;
                                }
                            case "win7": {
                                    success = Requirements.IsWin7; if (!success) message = Locales.GetText("intro_requirements_failure_win7"); break;
                                }
                            case "win2003": {
                                    success = Requirements.IsWin2003; if (!success) message = Locales.GetText("intro_requirements_failure_win2003"); break;
                                }
                            case "win2008": {
                                    success = Requirements.IsWin2008; if (!success) message = Locales.GetText("intro_requirements_failure_win2008"); break;
                                }
                            case "iis": {
                                    success = Requirements.IsIis; if (!success) message = Locales.GetText("intro_requirements_failure_iis"); break;
                                }
                            case "asp2": {
                                    success = Requirements.IsAsp2; if (!success) message = Locales.GetText("intro_requirements_failure_asp2"); break;
                                }
                            case "moss": {
                                    success = Requirements.IsMoss; if (!success) message = Locales.GetText("intro_requirements_failure_moss"); break;
                                }
                            case "wss": {
                                    success = Requirements.IsWss; if (!success) message = Locales.GetText("intro_requirements_failure_wss"); break;
                                }
                            case "mssql2005": {
                                    success = Requirements.IsMsSql2005GE; if (!success) message = Locales.GetText("intro_requirements_failure_mssql2005"); break;
                                }
                            case "msoffice12": {
                                    // Either Office 12 or Office 14 satisfies this token.
                                    success = Requirements.IsMsOffice12||Requirements.IsMsOffice14; 
                                    if (!success) message = Locales.GetText("intro_requirements_failure_msoffice12"); 
                                    break;
                                }
                            case "msofficesaveaspdf": {
                                    success = Requirements.IsMsOfficeSaveAsPdf; 
                                    if (!success) message = Locales.GetText("intro_requirements_failure_msofficesaveaspdf"); 
                                    break;
                                }
                            // Unknown tokens change neither success nor message. An earlier
                            // failure text survives them, and a list made only of unknown tokens
                            // counts as met.
                            default: {
                                    break;
                                }
                        }

                        // Clearing message discards failure texts from earlier alternatives. For
                        // example, with "winXP|win7" on a Windows 7 machine, winXP sets a failure
                        // text, then win7 succeeds and clears it. If no alternative passes, the
                        // text from the last known failing token is kept.
                        if (success) {
                            //No need to check other requirements
                            //we just need one successful
                            message = null;
                            break;
                        }
                    }
                } else {
                    // Matching is exact and case-sensitive. An unrecognized token leaves message
                    // null, so it is treated as met.
                    switch (requirements[i]) {
                        case "winXP": {
                                if (!Requirements.IsWinXP) message = Locales.GetText("intro_requirements_failure_winXP"); break;
                            }
                        case "win7": {
                                if (!Requirements.IsWin7) message = Locales.GetText("intro_requirements_failure_win7"); break;
                            }
                        case "win2003": {
                                if (!Requirements.IsWin2003) message = Locales.GetText("intro_requirements_failure_win2003"); break;
                            }
                        case "win2008": {
                                if (!Requirements.IsWin2008) message = Locales.GetText("intro_requirements_failure_win2008"); break;
                            }
                        case "iis": {
                                if (!Requirements.IsIis) message = Locales.GetText("intro_requirements_failure_iis"); break;
                            }
                        case "asp2": {
                                if (!Requirements.IsAsp2) message = Locales.GetText("intro_requirements_failure_asp2"); break;
                            }
                        case "moss": {
                                if (!Requirements.IsMoss) message = Locales.GetText("intro_requirements_failure_moss"); break;
                            }
                        case "wss": {
                                if (!Requirements.IsWss) message = Locales.GetText("intro_requirements_failure_wss"); break;
                            }
                        case "mssql2005": {
                                if (!Requirements.IsMsSql2005GE) message = Locales.GetText("intro_requirements_failure_mssql2005"); break;
                            }
                        case "msoffice12": {
                                // Only fails when neither Office 12 nor Office 14 is present.
                                if (!Requirements.IsMsOffice12&&!Requirements.IsMsOffice14)
                                    message = Locales.GetText("intro_requirements_failure_msoffice12"); 
                                break;
                            }
                        case "msofficesaveaspdf": {
                                if (!Requirements.IsMsOfficeSaveAsPdf) message = Locales.GetText("intro_requirements_failure_msofficesaveaspdf"); break;
                            }
                        default: {
                                break;
                            }
                    }
                }

                // Failure texts are joined with Environment.NewLine, with no leading newline
                // before the first one.
                if (!String.IsNullOrEmpty(message)) {
                    if (!String.IsNullOrEmpty(centerMessage)) {
                        centerMessage += Environment.NewLine;
                    }
                    centerMessage += message;
                    requirementsFailed = true;
                }
            }

            // Invoke is synchronous, so the labels are updated before either event handler runs.
            updateRequirements();

            // Handlers receive this panel as sender and EventArgs.Empty, so they must read details
            // from the panel itself.
            if (requirementsFailed) {
                if (OnRequirementsFailure != null) OnRequirementsFailure.Invoke(this, EventArgs.Empty);
            } else {
                if (OnRequirementsSuccess != null) OnRequirementsSuccess.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// This can be called from a worker thread. It re-invokes itself on the thread that owns
        /// centerLabel, then returns so the label work runs only on that thread.
        /// </summary>
        private void updateRequirements() {
            if (centerLabel.InvokeRequired) {
                centerLabel.Invoke(new MethodInvoker(updateRequirements));
                return;
            }

            // An empty message means every requirement passed. The panel returns to the intro
            // header with blank center and footer labels.
            if (String.IsNullOrEmpty(centerMessage)) {
                headerLabel.Text = Locales.GetText("intro_requirements_header");
                centerLabel.Text = "";
                footerLabel.Text = "";
                return;
            }

            // On failure, all three labels are replaced: a failure header, the newline-separated
            // list and a failure footer.
            headerLabel.Text = Locales.GetText("intro_requirements_failure_header");
            centerLabel.Text = centerMessage;
            footerLabel.Text = Locales.GetText("intro_requirements_failure_footer");
        }

        /// <summary>
        /// Raised after the labels are updated when at least one requirement produced a non-empty
        /// failure text.
        /// </summary>
        public event EventHandler OnRequirementsFailure;

        /// <summary>
        /// Raised after the labels are updated when no requirement produced a failure text, which
        /// includes an empty requirement list.
        /// </summary>
        public event EventHandler OnRequirementsSuccess;
    }
}
