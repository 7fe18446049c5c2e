/*
 * A base web page that keeps per-user state in session entries: the user profile, a data view, a
 * page size and a pending user message. A first, non-postback load clears all of these except the
 * profile. Errors are written to the event log and shown in a popup window through the same path
 * as user messages. View state is kept in the server cache, and a hidden form field carries its
 * key between requests.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Web.Caching;
using System.Configuration;
using log4net;

namespace DalleMex.MasterIndexManager.WebControls
{
    public class Page : System.Web.UI.Page
    {
        protected MasterIndexUserProfile CurrentUserProfile
        {
            get
            {
				MasterIndexUserProfile retValue = MasterIndexUserProfile.Anonimous;
				// A missing "profile" entry is treated as an expired session, so the user is sent
				// back to the MasterUrl app setting.
				if (this.Page.Session["profile"] != null)
					retValue = (MasterIndexUserProfile) this.Page.Session["profile"]; //user logged in
				else
				{//user not logged in
					//warn user
					string masterUrl = System.Configuration.ConfigurationSettings.AppSettings["MasterUrl"];
					this.Context.Response.Write(string.Format("<script language='JavaScript'>alert('Your Session has expired,\\r\\nplease try again from {0}!');</script>",masterUrl));
					//redirect
					this.Context.Response.Redirect(masterUrl);
				}
                return retValue;
            }
            set
            {
                this.Page.Session["profile"] = value;
            }
        }
        protected DataView CurrentDataView
        {
            get
            {
                return (DataView)this.Page.Session["dataView"];
            }
            set
            {
                this.Page.Session["dataView"] = value;
            }
        }
        protected int PageSize
        {
            get
            {
                // Unboxing throws if "pgsize" was never stored, so this relies on OnLoad having
                // set it on an earlier non-postback load.
                return (int)this.Page.Session["pgsize"];
            }
            set
            {
                this.Page.Session["pgsize"] = value;
            }
        }
        protected string UserMessage
        {
            get
            {
                return (string)this.Page.Session["usermessage"];
            }
            set
            {
                this.Page.Session["usermessage"] = value;
            }
        }

        protected override void OnLoad(EventArgs e)
        {
            // These entries are session-wide, not per page, so a fresh load of any derived page
            // clears state left by another page.
            if (!IsPostBack) 
            {
                this.CurrentDataView = null;
                this.PageSize = 0;
                this.UserMessage = "";
            }
            base.OnLoad (e);
        }
        protected override void OnError(EventArgs e)
        {
            Exception ex = this.Server.GetLastError();
            if (ex != null)
            {
                EventLog.WriteEntry("DalleMex HNMI" , ex.Message + "\r\n" + ex.StackTrace , EventLogEntryType.Error );
                this.ShowUserMessagesIfAny("ERROR: " + ex.Message);
            }
            base.OnError (e);
        }
        protected void ShowUserMessagesIfAny()
        {
            this.ShowUserMessagesIfAny(this.UserMessage);
        }

        protected void ShowUserMessagesIfAny(string message)
        {
            // The message is URL-encoded and apostrophes become %27, so the text cannot end the
            // single-quoted JavaScript string early.
            if (!string.IsNullOrEmpty(message)) 
		this.Context.Response.Write(string.Format("<SCRIPT language='JavaScript'>window.open('UserMessages.aspx?msg={0}', 'Attention','width=510,height=415,resizable=no,scrollbars=yes,location=no,directories=no,status=no,menubar=no,toolbar=no');</SCRIPT>", HttpUtility.UrlEncode(message).Replace("'", "%27")));
        }

		//saving the viewstate to the cache
        protected override void SavePageStateToPersistenceMedium(object viewState)
		{
			string key = string.Empty;
			// The session ID, a hash of a new GUID and the current ticks are combined, so each
			// save gets a separate cache entry.
			key = "VIEWSTATE_" + base.Session.SessionID + "_" + System.Guid.NewGuid().GetHashCode().ToString("X") + "_" + System.DateTime.Now.Ticks.ToString();

			// The entry expires a fixed Session.Timeout minutes after the save, with no sliding
			// renewal.
			Cache.Add(key,viewState,null,System.DateTime.Now.AddMinutes(Session.Timeout),Cache.NoSlidingExpiration,CacheItemPriority.Normal,null);

			this.RegisterHiddenField("__VIEWSTATE_KEY",key);
		}//SavePageStateToPersistenceMedium()

		//loading the viewstate from the cache
        protected override object LoadPageStateFromPersistenceMedium()
		{
			string key = string.Empty;
			key = Request.Form["__VIEWSTATE_KEY"];
			// An expired or evicted entry yields null here, and the page then has no view state to
			// restore.
			return Cache[key];
		}//LoadPageStateFromPersistenceMedium()

    }//page
}//ns
