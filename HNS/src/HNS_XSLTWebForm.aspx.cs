/*
 * Fills a drop-down with the stylesheet file names found in the rtf and xml subfolders of the
 * directory named by the "Xslt" application setting. It then preselects the name recorded in the
 * session schema's Xslt.Filename. The list is built only on the first request, and postbacks keep
 * it through view state. Unload writes the schema back to session.
 */
using System;
using System.Configuration;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Resources;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using DalleMex.Schema.Model;

namespace HNS
{
	public class HNS_XSLTWebForm : System.Web.UI.Page
	{
        protected System.Web.UI.WebControls.Label HNS_XSLTTransformationSpecificationLabel;
        protected System.Web.UI.WebControls.Panel HNS_XSLTPanel;

		public System.Web.UI.WebControls.DropDownList HNS_XSLTDropDownList;
		public HNSchema Schema;
        protected System.Web.UI.WebControls.Label Message;
        public ResourceManager resources;

		private void Page_Load(object sender, System.EventArgs e)
		{
            resources = new ResourceManager(typeof(HNS_XSLTWebForm));
            HNS_XSLTTransformationSpecificationLabel.ToolTip = resources.GetString("XsltTransformation");

            Session["Form"] = "HNS_XSLTWebForm";
			Schema = (HNSchema) Session["Schema"];
            // Building the list only when the request is not a postback avoids adding the same
            // entries again on each round trip.
            if (!IsPostBack)
            {
                // This leading empty entry stays selected when the schema names no stylesheet or
                // names one that is not listed.
                HNS_XSLTDropDownList.Items.Add("");
                try
                {
                    string xsltpath = System.Configuration.ConfigurationSettings.AppSettings["Xslt"];

                    if (System.IO.Directory.Exists(xsltpath))
                    {
                        // RTF files
                        string dir = Path.Combine(xsltpath, "rtf");
                        if (System.IO.Directory.Exists(dir))
                        {
                            // The pattern matches extensions that begin with ".xsl", so both
                            // ".xsl" and ".xslt" files appear. Only bare file names are added, so
                            // a name present in both folders is listed twice.
                            string[] f = System.IO.Directory.GetFiles(dir, "*.xsl*");
                            foreach(string fileName in f)
                            {
                                HNS_XSLTDropDownList.Items.Add(Path.GetFileName(fileName));
                            }
                        }
                        // XML files
                        dir = Path.Combine(xsltpath, "xml");
                        if (System.IO.Directory.Exists(dir))
                        {
                            string[] f = System.IO.Directory.GetFiles(dir, "*.xsl*");
                            foreach(string fileName in f)
                            {
                                HNS_XSLTDropDownList.Items.Add(Path.GetFileName(fileName));
                            }
                        }

                        // Clearing first means at most the one matching item ends up selected.
                        HNS_XSLTDropDownList.ClearSelection();
                        if (Schema.Xslt.Filename != "")
                        {
                            try
                            {
                                // FindByText returns null for a name that is not in the list. The
                                // exception that follows is caught and ignored, which leaves the
                                // blank entry selected.
                                HNS_XSLTDropDownList.Items.FindByText(Schema.Xslt.Filename).Selected = true;
                            }
                            catch
                            {
                            }
                        }
                    }
                    else
                    {
                        this.Message.Text = "ERROR: Find XSLT-Directory";
                    }
                }
                catch (Exception eX)
                {
                    // Failures while reading the directories are reported in the Message label
                    // instead of producing an error page.
                    this.Message.Text = "ERROR: Find XSLT: " + eX.Message;
                }
            }
		}

		#region Web Form Designer generated code
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			this.Unload += new System.EventHandler(this.HNS_XSLTWebForm_Unload);
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion

		private void HNS_XSLTWebForm_Unload(object sender, System.EventArgs e)
		{

			Session["Schema"] = Schema;
		}
	}
}
