using System;
using System.Configuration;
using System.IO;
using System.Web;
using System.Web.SessionState;
using DalleMex.Common.Transformation;
using DalleMex.Conversion.WebServices.Utilities;
using log4net.Config;

namespace ASP
{
    public partial class global_asax : HttpApplication
    {
        /// <summary>
        /// The logger is named after this class, so log4net settings can filter its output by that
        /// name.
        /// </summary>
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        
        /// <summary>
        /// Initializes the application
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Application_Start(object sender, EventArgs e) {
            FileInfo configFile = new FileInfo(Server.MapPath("log4hn.xml"));
            XmlConfigurator.Configure(configFile);

            // Set before the queue and statistics steps so the licence flag exists even if those
            // fail.
            Application.Add("IsValidLicense", true);

            #region Initialize the queue
            // Initialize the queue
            try {
                string queueFolder = ConfigurationManager.AppSettings["WorkFolder"];

                log.InfoFormat("Using workfolder '{0}'", queueFolder);
                // A missing or empty setting is turned into an exception here so it lands in the
                // error log below instead of creating a queue with no folder.
                if (string.IsNullOrEmpty(queueFolder)) {
                    throw new Exception("'WorkFolder' not specified");
                }

                // Create the queue with the specific rootfolder
                var q = new HNQueue(queueFolder);

                // Add the queue to the global storage
                Application.Add("Queue", q);
            }
            catch (Exception ex) {
                // Startup continues without a "Queue" entry, so later lookups of
                // Application["Queue"] get null.
                log.ErrorFormat("Failed to initialize application queue: {0}", ex.Message);
            }
            #endregion Initialize the queue


            #region Initialize the performance counter
            try
            {
                int PerfomanceEntrySize = 4;
                if (!string.IsNullOrEmpty(ConfigurationManager.AppSettings["PerfomanceEntrySize"]))
                {
                    // A non-numeric value makes int.Parse throw, which skips creating the store
                    // entirely rather than falling back to 4.
                    PerfomanceEntrySize = int.Parse(ConfigurationManager.AppSettings["PerfomanceEntrySize"]);
                }
                // An empty virtual path maps to the application's root folder, so statistics are
                // stored there.
                string folderPerfomancePath = Server.MapPath("");
                Application.Add("PerfomanceStore", new HNPerfomanceStore(PerfomanceEntrySize, folderPerfomancePath));
            }
            catch
            {
                //Error is consumed, since a failure to create the perfomance data shouldn't 
                //prevent the application from starting normally
            }
            #endregion


        }

        /// <summary>
        /// Called if the application is destroyed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Application_End(object sender, EventArgs e) {
            try
            {
                // If the store was never created, the lookup returns null and Save throws; the
                // catch below absorbs it.
                HNPerfomanceStore ps = (HNPerfomanceStore)Application["PerfomanceStore"];
                ps.Save();
            }
            catch
            {
                //Ignore Error to prevent problems with closing the application
            }
        }
        
        /// <summary>
        /// Error fatching
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Application_Error(object sender, EventArgs e)
        {
        }

        void Session_Start(object sender, EventArgs e) {
            // Code that runs when a new session is started

        }

        void Session_End(object sender, EventArgs e) {
            // Code that runs when a session ends. 
            // Note: The Session_End event is raised only when the sessionstate mode
            // is set to InProc in the Web.config file. If session mode is set to StateServer 
            // or SQLServer, the event is not raised.

        }
    }
}
