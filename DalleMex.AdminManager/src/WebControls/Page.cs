/*
 * A base page that keeps per-user values in session slots and keeps view state on the server. A
 * first, non-postback load clears the data view, page size and message. Errors go to the event log
 * and a popup. View state is cached under a session-prefixed key, and the key travels in a hidden
 * form field.
 */
using System;
using System.Data;
using System.Web;
using System.Web.UI;
using System.Configuration;
using System.Diagnostics;
using DalleMex.AdminManager;

namespace DalleMex.AdminManager.WebControls
{
	public class Page : System.Web.UI.Page
	{
		#region Overridable Properties

		protected UserProfile CurrentUserProfile
		{
			get
			{
				UserProfile res = UserProfile.Anonymous;

				// When the session holds no profile, for example after it expired, an alert script
				// is written and the browser is redirected to MasterUrl; the getter otherwise
				// falls back to Anonymous.
				if (Page.Session["profile"] != null) 
				{
					res = (UserProfile) Page.Session["profile"];
				}
				else 
				{
					string masterUrl = ConfigurationManager.AppSettings["MasterUrl"];
					Context.Response.Write(string.Format("<script language='JavaScript'>alert('Your Session has expired,\\r\\nplease try again from {0}!');</script>", masterUrl));		
					Context.Response.Redirect(masterUrl);
				}

				return res;
			}
			set 
			{
				Page.Session["profile"] = value;
			}
		}
		
		protected DataView CurrentDataView
		{
			get
			{
				return (DataView) Page.Session["dataView"];
			}
			set 
			{
				Page.Session["dataView"] = value;
			}
		}
		
		protected int PageSize
		{
			get
			{
				// The session slot is unboxed directly, so reading it before OnLoad has stored a
				// value throws.
				return (int) Page.Session["pgsize"];
			}
			set 
			{
				Page.Session["pgsize"] = value;
			}
		}
		
		protected string UserMessage
		{
			get
			{
				return (string) Page.Session["usermessage"];
			}
			set 
			{
				Page.Session["usermessage"] = value;
			}
		}

		#endregion
		
		#region Overridden Methods

		protected override void OnLoad(EventArgs e)
		{
			// Only a first request resets these slots; postbacks keep the values from earlier
			// requests.
			if (!IsPostBack)
			{
				CurrentDataView = null;
				PageSize = 0;	
				UserMessage = "";
			}
			
			base.OnLoad(e);
		}


		protected override void OnError(EventArgs e)
		{
			Exception ex = Server.GetLastError();
			if (ex != null)
			{
				EventLog.WriteEntry("DalleMex Admin", ex.Message + "\r\n" + ex.StackTrace, EventLogEntryType.Error);
				ShowUserMessagesIfAny("ERROR: " + ex.Message);
			}
			
			base.OnError(e);
		}

		protected void ShowUserMessagesIfAny()
		{
			ShowUserMessagesIfAny(UserMessage);
		}

		protected void ShowUserMessagesIfAny(string message)
		{
			if (!string.IsNullOrEmpty(message))
			{
				Context.Response.Write(string.Format("<SCRIPT language='JavaScript'>window.open('UserMessages.aspx?msg={0}', 'Attention','width=510,height=415,resizable=no,scrollbars=yes,location=no,directories=no,status=no,menubar=no,toolbar=no');</SCRIPT>", HttpUtility.UrlEncode(message)));
			}
		}

		protected override void SavePageStateToPersistenceMedium(Object viewState)
		{
			string strKey = string.Empty;  
      
			// create unique key
			strKey = "VIEWSTATE_" + Session.SessionID + "_" + System.Guid.NewGuid().GetHashCode().ToString("X") + "_" + DateTime.Now.Ticks.ToString(); 
  
			// use cache API for caching purposes; Mono hands a page without view state null, which
			// the cache does not take
			Cache.Add( strKey, 
				viewState ?? new Pair(), 
				null, 
				DateTime.Now.AddMinutes(this.Session.Timeout), 
				System.Web.Caching.Cache.NoSlidingExpiration, 
				System.Web.Caching.CacheItemPriority.Normal, 
				null);

			ClientScript.RegisterHiddenField("__VIEWSTATE_KEY", strKey);
		}


		protected override Object LoadPageStateFromPersistenceMedium()
		{
			string strKey = string.Empty;

			strKey = Request.Form["__VIEWSTATE_KEY"];

			// the key must have been issued for this session
			if (strKey != null && !strKey.StartsWith("VIEWSTATE_" + Session.SessionID + "_", StringComparison.Ordinal))
			{
				return null;
			}
  
			return Cache[strKey];
		}

		#endregion

	}
}
