using System.Data.SqlClient;
using System.Threading;
using System.Configuration;
using System.Security.Principal;

namespace DalleMex.AdminManager
{
	/// <summary>
	/// DalleMex Admin Managers User Profile
	/// </summary>
	public enum UserProfile
	{
	    /// <summary>
	    /// Configuration Administrator Access
	    /// </summary>
	    Administrator,
        /// <summary>
        /// Power Users Access
        /// </summary>
	    PowerUser,
        /// <summary>
        /// Anonymous Access
        /// </summary>
	    Anonymous,
        /// <summary>
        /// FlexMenu's name for Administrator
        /// </summary>
	    AdminUser = Administrator,
        /// <summary>
        /// The further profiles the HNConfiguration and HNFieldMappingAdmin pages turn away
        /// (User, Operator, Main, Configuration, Manager), and two that no page checks
        /// (RestrictedAdmin, ReadOnly); GetCurrentSignedUserProfile gives none of them.
        /// </summary>
	    User = Anonymous + 1,
	    Operator,
	    RestrictedAdmin,
	    ReadOnly,
	    Main,
	    Configuration,
	    Manager
	}

    public abstract class ManagerBase
    {
		/// <summary>
		/// Admin membership is checked first, so a user in both configured groups gets
		/// Administrator. Anyone in neither group falls through to Anonymous.
		/// </summary>
		public static UserProfile GetCurrentSignedUserProfile()
		{
		    //
			// Make sure we've logged in as a Domain user.
			//
			WindowsPrincipal wp = (WindowsPrincipal) Thread.CurrentPrincipal;
			// A missing setting yields null here, which is passed as it stands to IsInRole.
			string adminGroup = ConfigurationManager.AppSettings["AdminGroup"];
			string powerUsersGroup = ConfigurationManager.AppSettings["PowerUsersGroup"];
				
			//
			// Detect the role ...
			//
			if (wp.IsInRole(adminGroup))
			{
				return UserProfile.Administrator;
			}
			else if (wp.IsInRole(powerUsersGroup))
			{
				return UserProfile.PowerUser;
			}
			else
			{
				return UserProfile.Anonymous;
			}
		}

    }
}
