using System;
using System.Web.Profile;
using System.Web.SessionState;
using DalleMex.AdminManager;

namespace HNFieldMappingAdmin
{
	/// <summary>
	/// Summary description for BlankContent.
	/// </summary>
	public class BlankContentForm : DalleMex.AdminManager.WebControls.Page, IRequiresSessionState
	{
		protected System.Web.UI.WebControls.PlaceHolder contentsPlaceHolder;	
		protected System.Web.UI.HtmlControls.HtmlForm Form1;
		
    protected void Page_Load(object sender, System.EventArgs e)
		{
      string url = Request.QueryString["url"];
      if (url == null || url == "")
      {
        return;
      }

      Uri target;
      if (!Uri.TryCreate(Request.Url, url, out target)
        || !String.Equals(target.Host, Request.Url.Host, StringComparison.OrdinalIgnoreCase))
      {
        return;
      }

      Response.Redirect(url, true);
    }

		#region Web Form Designer generated code
		protected override void OnInit(EventArgs e)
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
		
		}

    protected DefaultProfile Profile
    { 
      get 
      {
        return (DefaultProfile)(Context.Profile);
      }
    }

    protected new Global ApplicationInstance
    { 
      get 
      {
        return (Global)(Context.ApplicationInstance);
      }
    }
		#endregion
	}
}
