/*
 * Builds a panel that lists Windows services for a server role with their display name, status and
 * registry description, and lets the user start, restart or stop them from popup menus. The
 * constructor resolves the role to service names under hashed keys, queries each service once, and
 * renders one table row per service whose control ids derive from that key. A header menu acts on
 * every listed service and a per-row menu on one. Both post back to onMenuItemClick, which runs
 * the command through ServiceController and rewrites the row's menu entries and status literal,
 * found again by those same ids. Menu button images are collected while building and get their
 * source paths only in the Load handler, when the page request is reachable.
 */
using System;
using System.Collections.Specialized;
using System.ServiceProcess;
using System.Text;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Microsoft.Win32;
using System.Collections;

namespace HNConfiguration.Controls {

    public class HnServices : Panel {

        /// <summary>
        /// The Manager names are the ones the pages use for the three server roles. AdminServer and
        /// WorkflowServer have bits of their own; an OR of several roles lists all services.
        /// </summary>
        public enum Servers { DmsServer, Transmission, PublishingServer, All,
            DistributionManager = DmsServer, TransmissionManager = Transmission, PublishingManager = PublishingServer,
            /// <summary>
            /// In the constructor only the values 0, 1 and 2 select a single role; All (3),
            /// AdminServer (4), WorkflowServer (8) and any other value fall through to the default
            /// branch, which lists every service.
            /// </summary>
            AdminServer = 4, WorkflowServer = 8 };

        /// <summary>
        /// Names whose display name and status could be read when the table was built; a service
        /// that threw while being read is left out.
        /// </summary>
        private StringCollection installedServiceNames;
        /// <summary>
        /// Maps a generated key ("id" plus a hex hash) to the real service name; the key is what
        /// row, button and literal ids are built from, and what onMenuItemClick looks up from the
        /// menu's SourceId.
        /// </summary>
        private NameValueCollection serviceNames;
        /// <summary>
        /// Images of every menu button in creation order: index 0 is the header button that acts on
        /// all services, the rest belong to service rows; HnServices_Load relies on that order.
        /// </summary>
        private ArrayList menuButtonImages;
        private HnMenu servicesMenu;
        private HnMenu serviceMenu;

        /// <summary>
        /// Each name is followed by a semicolon, e.g. "HN_ERService;HN_FSMService;", and the result
        /// is empty when no service could be read.
        /// </summary>
        public string InstalledServiceNames {
            get {
                StringBuilder sb = new StringBuilder();
                for (int i = 0, n = installedServiceNames.Count; i < n; i++) {
                    sb.Append(installedServiceNames[i]).Append(";");
                }
                return sb.ToString();
            }
        }

        public HnServices(Servers server) {
            serviceNames = new NameValueCollection();
            installedServiceNames = new StringCollection();
            menuButtonImages = new ArrayList();

            // set service names
            switch (server) {
            case Servers.DmsServer:
                addServiceNames("VALDENIA FSC");
                break;
            case Servers.Transmission:
                addServiceNames("HN_ERService;HN_FSMService");
                break;
            case Servers.PublishingServer:
                addServiceNames("HN_KTService;HN_KTCService1;HN_KTCService2;HN_KTCRouterService;HN_KTPublishService;HN_BLService");
                break;
            case Servers.All:
            default:
                addServiceNames(
                    "VALDENIA FSC;" +
                    "HN_ERService;HN_FSMService;" +
                    "HN_KTService;HN_KTCService1;HN_KTCService2;HN_KTCRouterService;HN_KTPublishService;HN_BLService");
                break;
            }

            HnSectionPanel hnSectionPanel;
            HnCss hnCss;

            // services panel
            string label;
            HnTable hnTable;
            Table table;
            TableRow tableRow;
            TableHeaderCell headerCell;
            HtmlGenericControl nobr;
            HtmlButton button;
            HtmlImage img;

            this.CssClass = "Service";

            // Both menus report clicks to onMenuItemClick, which tells them apart only by item
            // text, so the item names here must match the cases there.
            servicesMenu = new HnMenu("ssMenu", new string[] { "Start All", "Stop All" });
            servicesMenu.MenuItemClick += new HnMenuItemClickEventHandler(onMenuItemClick);
            this.Controls.Add(servicesMenu);
            serviceMenu = new HnMenu("sMenu", new string[] { "Start", "Restart", "Stop" });
            serviceMenu.MenuItemClick += new HnMenuItemClickEventHandler(onMenuItemClick);
            this.Controls.Add(serviceMenu);

            // create service section

            label = "Services";
            hnCss = new HnCss(HnIndents.Level1, HnStyles.Heading1);
            hnSectionPanel = new HnSectionPanel(label, hnCss);

            hnTable = new HnTable(hnCss);
            // Grid spacer rows above and below the heading row; false picks the four-column layout
            // that fits the header row's inserted center cell.
            hnTable.Rows.Add(new HnTableGridCols(hnCss, false));
            hnTable.Rows.Add(new HnTableRowHeader("", hnCss, "Services", true, ""));
            hnTable.Rows.Add(new HnTableGridCols(hnCss, false));
            hnSectionPanel.Controls.Add(hnTable);

            table = new Table();
            table.CssClass = "Service";
            table.CellSpacing = 0;
            table.CellPadding = 0;
            table.Width = new Unit("100%");

            // create body header row
            tableRow = new TableRow();
            tableRow.ID = HnTools.GetTableRowId(label);
            tableRow.CssClass = "Service";
            headerCell = new TableHeaderCell();
            headerCell.CssClass = "ServiceName";
            nobr = new HtmlGenericControl("nobr");
            nobr.Controls.Add(new LiteralControl("Name"));
            headerCell.Controls.Add(nobr);
            tableRow.Cells.Add(headerCell);
            headerCell = new TableHeaderCell();
            headerCell.CssClass = "ServiceStatus";
            nobr = new HtmlGenericControl("nobr");
            button = new HtmlButton();
            // The header button's id is "ServicesMenuButton"; its image is the first one added to
            // menuButtonImages and so gets the level-1 icon at Load.
            button.ID = label + "MenuButton";
            button.Attributes["class"] = "Menu";
            button.Attributes["onclick"] = servicesMenu.GetMenuShowReference(label,
                new string[] { "Start All", "Stop All" });
            button.Attributes["onblur"] = servicesMenu.GetMenuHideReference();
            img = new HtmlImage();
            img.Border = 0;
            menuButtonImages.Add(img);
            button.Controls.Add(img);
            nobr.Controls.Add(button);
            nobr.Controls.Add(new LiteralControl("Status"));
            headerCell.Controls.Add(nobr);
            tableRow.Cells.Add(headerCell);
            headerCell = new TableHeaderCell();
            headerCell.CssClass = "ServiceDescription";
            nobr = new HtmlGenericControl("nobr");
            nobr.Controls.Add(new LiteralControl("Description"));
            headerCell.Controls.Add(nobr);
            tableRow.Cells.Add(headerCell);

            table.Rows.Add(tableRow);

            ServiceController sc = null;
            StringCollection taskNames = new StringCollection();
            string serviceId;
            string serviceDisplayName;
            string serviceStatus;
            string serviceDescription;
            string onMenuShowHandler;
            string onMenuHideHandler;
            RegistryKey key;
            // One hide script serves every row; only the show script differs per row, since it
            // carries the row key and that service's allowed tasks.
            onMenuHideHandler = serviceMenu.GetMenuHideReference();
            for (int i = 0, n = serviceNames.Count; i < n; i++) {
                serviceId = serviceNames.Keys[i];
                taskNames.Clear();

                try {
                    // Reading DisplayName or Status, not creating the controller, is what fails
                    // for a service that is not installed; the catch below then makes the row an
                    // "Undefined" entry whose description is the exception message and whose menu
                    // offers no tasks.
                    sc = new ServiceController(serviceNames[i], ".");
                    serviceDisplayName = sc.DisplayName;
                    serviceStatus = sc.Status.ToString();
                    // Offered tasks follow the current status: a stopped or stopping service can
                    // only be started, a running, starting or resuming one restarted or stopped, a
                    // paused or pausing one only restarted; any other status offers nothing.
                    // onMenuItemClick repeats this mapping after a command.
                    switch (sc.Status) {
                    case ServiceControllerStatus.Stopped:
                        taskNames.Add("Start");
                        break;
                    case ServiceControllerStatus.StopPending:
                        taskNames.Add("Start");
                        break;
                    case ServiceControllerStatus.Running:
                        taskNames.AddRange(new string[] { "Restart", "Stop" });
                        break;
                    case ServiceControllerStatus.StartPending:
                        taskNames.AddRange(new string[] { "Restart", "Stop" });
                        break;
                    case ServiceControllerStatus.Paused:
                        taskNames.Add("Restart");
                        break;
                    case ServiceControllerStatus.PausePending:
                        taskNames.Add("Restart");
                        break;
                    case ServiceControllerStatus.ContinuePending:
                        taskNames.AddRange(new string[] { "Restart", "Stop" });
                        break;
                    default:
                        break;
                    }
                    try {
                        // OpenSubKey returns null for a missing key and GetValue returns null for
                        // a missing value; either makes this chain throw, and the inner catch
                        // leaves the description empty without treating the service as missing.
                        key = Registry.LocalMachine.OpenSubKey(
                            @"SYSTEM\CurrentControlSet\Services\" + serviceNames[i]);
                        serviceDescription = key.GetValue("Description").ToString();
                    } catch {
                        serviceDescription = "";
                    }
                    // Reached only when display name and status were read, so
                    // InstalledServiceNames lists just the services found on this machine.
                    installedServiceNames.Add(serviceNames[i]);
                } catch(Exception ex) {
                    serviceDisplayName = serviceNames[i];
                    serviceStatus = "Undefined";
                    serviceDescription = ex.Message;
                    taskNames.Clear();
                } finally {
                    // Resetting sc matters because a later iteration whose constructor throws
                    // would otherwise close this already closed controller again in its finally.
                    if (sc != null) close(sc);
                    sc = null;
                }

                onMenuShowHandler = serviceMenu.GetMenuShowReference(serviceId, taskNames);
                // (i % 2) == 1 marks the second, fourth and later even-numbered service rows as
                // alternates, giving them class "ServiceAltRow" instead of "ServiceRow".
                table.Rows.Add(createTableRow(
                    serviceId, serviceDisplayName, serviceStatus, serviceDescription,
                    onMenuShowHandler, onMenuHideHandler, (i % 2) == 1));
            }

            hnSectionPanel.Controls.Add(table);

            // add everything to panel
            this.Controls.Add(hnSectionPanel);

            // Image paths need Page.Request, which is reachable only once the control sits on a
            // page, so they are set in the Load handler.
            this.Load += new EventHandler(HnServices_Load);
        }

        /// <summary>
        /// Builds one service row whose ids all come from serviceId: "row" plus the key for the
        /// row, key plus "MenuButton" for the button and key plus "StatusLiteral" for the status
        /// text; the last two are what onMenuItemClick finds again with FindControl.
        /// </summary>
        private TableRow createTableRow(string serviceId, string serviceName,
            string serviceStatus, string serviceDescription, 
            string onMenuShowHandler, string onMenuHideHandler, bool isAlternativeRow) {
            TableRow row;
            TableCell cell;
            HtmlGenericControl nobr;
            HtmlButton button;
            HtmlImage img;
            Literal literal;

            row = new TableRow();
            row.ID = HnTools.GetTableRowId(serviceId);
            row.CssClass = String.Format("Service{0}Row", isAlternativeRow ? "Alt" : "");

            // Empty or null values become "&nbsp;" so every cell still renders with height.
            serviceName = (serviceName == null || serviceName == "") ? "&nbsp;" : serviceName;
            serviceStatus = (serviceStatus == null || serviceStatus == "") ? "&nbsp;" : serviceStatus;
            serviceDescription = (serviceDescription == null || serviceDescription == "") ? "&nbsp;" : serviceDescription;

            cell = new TableCell();
            cell.CssClass = "ServiceName";
            nobr = new HtmlGenericControl("nobr");
            nobr.Controls.Add(new LiteralControl(serviceName));
            cell.Controls.Add(nobr);
            row.Cells.Add(cell);

            cell = new TableCell();
            cell.CssClass = "ServiceStatus";
            cell.Text = serviceStatus;
            nobr = new HtmlGenericControl("nobr");
            button = new HtmlButton();
            button.ID = serviceId + "MenuButton";
            button.Attributes["class"] = "Menu";
            button.Attributes["onclick"] = onMenuShowHandler;
            button.Attributes["onblur"] = onMenuHideHandler;
            img = new HtmlImage();
            img.Border = 0;
            // Row images go after the header image, so they sit at index 1 and above in
            // menuButtonImages.
            menuButtonImages.Add(img);
            button.Controls.Add(img);
            nobr.Controls.Add(button);
            literal = new Literal();
            literal.ID = serviceId + "StatusLiteral";
            literal.Text = serviceStatus;
            nobr.Controls.Add(literal);
            cell.Controls.Add(nobr);
            row.Cells.Add(cell);

            cell = new TableCell();
            cell.CssClass = "ServiceDescription";
            cell.Text = serviceDescription;
            row.Cells.Add(cell);

            return row;
        }

        /// <summary>
        /// Splits on ';', trims, skips empties and duplicates. Key is "id" plus the hex hash of the
        /// name, so ids stay free of spaces such as in "VALDENIA FSC".
        /// </summary>
        private void addServiceNames(string combinedServiceNames) {
            // E.g. "A; ;A;B" yields entries for "A" and "B" only; because the key is the hash of
            // the trimmed name, a name whose hash equals an earlier one's is skipped as well.
            string[] snames = combinedServiceNames.Split(new char[] { ';' });
            string sname;
            string sid;
            for (int i = 0; i < snames.Length; i++) {
                sname = snames[i].Trim();
                sid = "id" + sname.GetHashCode().ToString("x");
                if (serviceNames[sid] == null && sname != "") {
                    serviceNames.Add(sid, sname);
                }
            }
        }

        /// <summary>
        /// Runs the chosen command on one service or on all of them, then refreshes each touched
        /// row's menu and status text; an unknown item leaves cmd and ids empty, so nothing
        /// happens.
        /// </summary>
        private void onMenuItemClick(object sender, HnMenuItemClickEventInfo info) {
            ServiceController sc = null;
            StringCollection ids = new StringCollection();
            string cmd = "";

            switch (info.MenuItem) {
            case "Start All":
                // Start All uses the Restart command, so services already running are stopped and
                // started again, while the others are only started.
                cmd = "Restart";
                ids.AddRange(serviceNames.AllKeys);
                break;
            case "Stop All":
                cmd = "Stop";
                ids.AddRange(serviceNames.AllKeys);
                break;
            case "Start":
                cmd = "Start";
                // SourceId is used as a serviceNames key, the same key the row's menu was given in
                // the constructor.
                ids.Add(info.SourceId);
                break;
            case "Restart":
                cmd = "Restart";
                ids.Add(info.SourceId);
                break;
            case "Stop":
                cmd = "Stop";
                ids.Add(info.SourceId);
                break;
            default:
                break;
            }

            StringCollection taskNames = new StringCollection();
            HtmlButton button;
            Literal literal;
            // Services are handled one after another, and each wait below holds the request until
            // that service settles.
            for (int i = 0, n = ids.Count; i < n; i++) {
                try {
                    sc = new ServiceController(serviceNames[ids[i]], ".");
                    if (sc == null) {
                        continue;
                    }
                    switch (cmd) {
                    case "Start":
                        if (sc.Status != ServiceControllerStatus.Running) {
                            sc.Start();
                            // The request waits only while the service is still starting; a
                            // service that falls back to stopped ends the wait.
                            waitWhileStartPending(sc);
                        }
                        break;
                    case "Restart":
                        if (sc.Status == ServiceControllerStatus.Running) {
                            sc.Stop();
                            // WaitForStatus is called without a timeout, so this returns only once
                            // the service reports Stopped.
                            sc.WaitForStatus(ServiceControllerStatus.Stopped);
                        }
                        // Checked again after the stop, so a service that just stopped, or one
                        // that was not running at all, is then started.
                        if (sc.Status != ServiceControllerStatus.Running) {
                            sc.Start();
                            waitWhileStartPending(sc);
                        }
                        break;
                    case "Stop":
                        // Only a running service is stopped; any other status, including paused,
                        // is left as it is.
                        if (sc.Status == ServiceControllerStatus.Running) {
                            sc.Stop();
                            sc.WaitForStatus(ServiceControllerStatus.Stopped);
                        }
                        break;
                    default:
                        break;
                    }

                    // Same status-to-task mapping as in the constructor, applied to the status
                    // after the command.
                    taskNames.Clear();
                    switch (sc.Status) {
                    case ServiceControllerStatus.Stopped:
                        taskNames.Add("Start");
                        break;
                    case ServiceControllerStatus.StopPending:
                        taskNames.Add("Start");
                        break;
                    case ServiceControllerStatus.Running:
                        taskNames.AddRange(new string[] { "Restart", "Stop" });
                        break;
                    case ServiceControllerStatus.StartPending:
                        taskNames.AddRange(new string[] { "Restart", "Stop" });
                        break;
                    case ServiceControllerStatus.Paused:
                        taskNames.Add("Restart");
                        break;
                    case ServiceControllerStatus.PausePending:
                        taskNames.Add("Restart");
                        break;
                    case ServiceControllerStatus.ContinuePending:
                        taskNames.AddRange(new string[] { "Restart", "Stop" });
                        break;
                    default:
                        break;
                    }
                    // Both lookups use the ids createTableRow gave the row; a missing control
                    // leads to an exception that the empty catch absorbs, so that row keeps its
                    // old menu and status.
                    button = (HtmlButton)FindControl(ids[i] + "MenuButton");
                    button.Attributes["onclick"] = serviceMenu.GetMenuShowReference(ids[i], taskNames);
                    literal = (Literal)FindControl(ids[i] + "StatusLiteral");
                    literal.Text = sc.Status.ToString();
                } catch {
                    // DO NOTHING
                } finally {
                    if (sc != null) close(sc);
                    sc = null;
                }
            }

        }

        /// <summary>
        /// Sleeps 250 ms before each check, so it waits at least once even when the service is
        /// already running; Refresh discards the cached status so the loop sees the current one.
        /// There is no time limit, so a service stuck in StartPending keeps the request here.
        /// </summary>
        private static void waitWhileStartPending(ServiceController sc) {
            do {
                System.Threading.Thread.Sleep(250);
                sc.Refresh();
            } while (sc.Status == ServiceControllerStatus.StartPending);
        }

        /// <summary>
        /// With no images there is nothing to set; otherwise the first image gets the level-1 icon
        /// and each later one the level-2 icon, under the application path with a trailing slash
        /// removed, e.g. "/" becomes "" and gives "/images/L1MenuIcon.png".
        /// </summary>
        private void HnServices_Load(object sender, EventArgs e) {
            if (menuButtonImages.Count == 0) {
                return;
            }

            HtmlImage img = (HtmlImage)menuButtonImages[0];
            img.Src = String.Format("{0}/images/L1MenuIcon.png", Page.Request.ApplicationPath.TrimEnd('/'));
            for (int i = 1, n = menuButtonImages.Count; i < n; i++) {
                img = (HtmlImage)menuButtonImages[i];
                img.Src = String.Format("{0}/images/L2MenuIcon.png", Page.Request.ApplicationPath.TrimEnd('/'));
            }
            
        }

        /// <summary>
        /// Mono's ServiceController has no service manager to close and throws NotImplementedException.
        /// </summary>
        private static void close(ServiceController sc) {
            // Any exception other than NotImplementedException still reaches the caller.
            try {
                sc.Close();
            } catch (NotImplementedException) {
            }
        }

        /// <summary>
        /// Reading Status forces the lookup, so a missing service or an invalid name makes it throw
        /// and the method return false; the controller is closed on both paths.
        /// </summary>
        public static bool IsServiceDefined(string serviceName) {
            ServiceController sc = null;
            try {
                sc = new ServiceController(serviceName, ".");
                string s = sc.Status.ToString();
                return true;
            } catch {
                return false;
            } finally {
                if (sc != null) close(sc);
                sc = null;
            }
        }
    }
}
