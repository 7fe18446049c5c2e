/*
 * Maps the current thread's Windows principal to a user profile through group names read from app
 * settings; the admin group is checked first, so members of both groups become Administrator.
 */
#region Using directives
using System.Threading;
using System.Security.Principal;
using System.Configuration;
#endregion

namespace DalleMex.MasterIndexManager
{
	public abstract class ManagerBase
	{		
		public static MasterIndexUserProfile GetCurrentSignedUserProfile()
		{
			WindowsPrincipal principal;
			// Requires a WindowsPrincipal on the thread; any other principal type makes this cast
			// throw.
			principal = (WindowsPrincipal)Thread.CurrentPrincipal;

			string adminGroup;
			adminGroup = ConfigurationSettings.AppSettings["AdminGroup"];

			string powerUsersGroup;
			powerUsersGroup = ConfigurationSettings.AppSettings["PowerUsersGroup"];

			if(principal.IsInRole(adminGroup))
				return MasterIndexUserProfile.Administrator;
			else if(principal.IsInRole(powerUsersGroup))
				return MasterIndexUserProfile.PowerUser;
			else
				return MasterIndexUserProfile.Anonimous;
		}
	}
}
