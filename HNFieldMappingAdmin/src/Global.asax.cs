/*
 * Sets up each session and the request principal for the web application. Session_Start seeds
 * default session values and, once per session, builds the list of field mapping files from an XML
 * configuration file named in appSettings. Application_AuthenticateRequest supplies a Windows
 * principal when no user was authenticated and copies the user onto the current thread. The other
 * application events are empty.
 */
using System;
using System.IO;
using System.Xml;
using System.Configuration;
using System.ComponentModel;
using System.Security.Principal;
using System.Threading;
using System.Web;
using System.Web.SessionState;
using HNFieldMappingAdmin.Model;

namespace HNFieldMappingAdmin
{
	public class Global : System.Web.HttpApplication
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;

		public Global()
		{
			InitializeComponent();
		}	
		
		protected void Application_Start(Object sender, EventArgs e)
		{
		}
 
		protected void Session_Start(Object sender, EventArgs e)
		{
			// Locking on the Global type serialises session starts across the whole application,
			// so only one session reads the configuration file at a time.
			lock (typeof(Global))
			{
			    // Each key is seeded only while it reads as null; the file and clipboard entries
			    // start out null, and IsEditMode starts as true, so a new session opens in edit
			    // mode.
			    if (this.Session["FieldMappingFile"] == null)
			    {
			        this.Session.Add("FieldMappingFile", null);
			    }
			    if (this.Session["IsEditMode"] == null)
			    {
			        this.Session.Add("IsEditMode", true);
			    }
			    if (this.Session["ClipBoard"] == null)
			    {
			        this.Session.Add("ClipBoard", null);
			    }
			    if (this.Session["FieldMappingFileInfos"] == null)
			    {
                    HNFieldMappingFileInfoCollection fmfiCollection = new HNFieldMappingFileInfoCollection();
			        try
			        {
                        XmlDocument hnConfiguration = new XmlDocument();				        
				        // The path comes from the HNConfigurationFile app setting; a missing
				        // setting or an unreadable file throws into the empty catch below.
				        hnConfiguration.Load(ConfigurationSettings.AppSettings["HNConfigurationFile"]);

                        // Only the first DmsServer element is read; if there is none, the next
                        // call throws and nothing is collected.
                        XmlNode dmsServerNode = hnConfiguration.SelectSingleNode(
                            "/DallemexConfiguration/DmsServer[position()=1]");
                            
                        // The first DocumentManagementSystem's FieldMappingFile attribute, when
                        // present and non-empty, is added with the tag "DMS".
                        XmlNode dmsNode = dmsServerNode.SelectSingleNode(
                            "DocumentManagementSystem[position()=1]/@FieldMappingFile");
                        if (dmsNode != null)
                        {
                            string fieldMappingFile = dmsNode.Value;
                            if (fieldMappingFile != null && fieldMappingFile != "")
                            {
                                fmfiCollection.Add(
                                    new HNFieldMappingFileInfo(
                                        fieldMappingFile,
                                        "DMS"));
                            }
                        }
                        
                        // Each non-empty WatchFolder BaseDirectory of the first
                        // FilesystemConnector is passed, with the collection, to
                        // HNFieldMappingFileInfo.AddFscFolderFiles.
                        XmlNodeList fscNodes = dmsServerNode.SelectNodes(
                            "FilesystemConnector[position()=1]/WatchFolder/@BaseDirectory");
                        for (int i = 0, n = fscNodes.Count; i < n; i ++)
                        {
                            string fsfDirectory = fscNodes[i].Value;
                            if (fsfDirectory != null && fsfDirectory != "")
                            {
                                HNFieldMappingFileInfo.AddFscFolderFiles(new DirectoryInfo(fsfDirectory), fmfiCollection);
                            }
                        }

                        XmlNode publishingServerNode = hnConfiguration.SelectSingleNode(
                            "/DallemexConfiguration/PublishingServer[position()=1]");
                        
                        // Each non-empty Database FieldMappingFile under the first Databases
                        // element is tagged "Domino"; a missing PublishingServer throws here,
                        // after the DMS and folder entries are already in.
                        XmlNodeList dominoNodes = publishingServerNode.SelectNodes(
                            "Databases[position()=1]/Database/@FieldMappingFile");
                        for (int i = 0, n = dominoNodes.Count; i < n; i ++)
                        {
                            string fieldMappingFile = dominoNodes[i].Value;
                            if (fieldMappingFile != null && fieldMappingFile != "")
                            {
                                fmfiCollection.Add(
                                    new HNFieldMappingFileInfo(
                                        fieldMappingFile,
                                        "Domino"));
                            }
                        }
			        }
			        catch {}
			        
			        // Reached even after a failure, so the session always gets a collection,
			        // possibly partial or empty; entries added before an exception stay in it.
			        this.Session.Add("FieldMappingFileInfos", fmfiCollection);
			    }
			}
		}

		protected void Application_BeginRequest(Object sender, EventArgs e)
		{

		}

		protected void Application_EndRequest(Object sender, EventArgs e)
		{

		}

		protected void Application_AuthenticateRequest(Object sender, EventArgs e)
		{
			// Where the host authenticated nobody (no Windows authentication, as under nginx and
			// fastcgi-mono-server4), the request runs as the account that runs the site; the groups of
			// the caller or of that account decide the AdminGroup and PowerUsersGroup checks of the pages.
			if (Context.User == null || !Context.User.Identity.IsAuthenticated)
				Context.User = new WindowsPrincipal(WindowsIdentity.GetCurrent());
			// Copying the principal to the thread lets code that checks Thread.CurrentPrincipal
			// see the same user as Context.User.
			Thread.CurrentPrincipal = Context.User;
		}

		protected void Application_Error(Object sender, EventArgs e)
		{

		}

		protected void Session_End(Object sender, EventArgs e)
		{

		}

		protected void Application_End(Object sender, EventArgs e)
		{

		}		
						
		#region Web Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			this.components = new System.ComponentModel.Container();
		}
		#endregion
	}
}
