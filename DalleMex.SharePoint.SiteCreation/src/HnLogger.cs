using Microsoft.SharePoint.Administration;

namespace DalleMex.SharePoint.SiteCreation
{
	/// <summary>
	/// Trace of the site creation feature receivers, written to SharePoint's trace log as the publishing
	/// receiver's HnLogger writes it.
	/// </summary>
	internal static class HnLogger
	{
		public static void Monitor(string categoryName, string message)
		{
			SPDiagnosticsService.Local.WriteTrace(
				0,
				new SPDiagnosticsCategory(categoryName, TraceSeverity.Monitorable, EventSeverity.Information),
				TraceSeverity.Monitorable,
				message,
				null);
		}
	}
}
