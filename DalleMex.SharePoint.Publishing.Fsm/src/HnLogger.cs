/*
 * Writes messages to the SharePoint trace log through SPDiagnosticsService.Local. Each public
 * method pairs one TraceSeverity with one EventSeverity and passes the message on to write.
 */
using Microsoft.SharePoint.Administration;


namespace DalleMex.SharePoint.Publishing.Fsm
{
	/// <summary>
	/// Summary description for HnLogger.
	/// </summary>
	internal static class HnLogger
	{
		const string	hnspp						= "DalleMex.SharePoint.Publishing.Fsm";

		public static void Verbose(string	categoryName, string message)
		{
			write( TraceSeverity.Verbose,
				EventSeverity.Verbose,
				categoryName,
				message);
		}

		public static void Information(string	categoryName, string message)
		{
			write( TraceSeverity.Monitorable,
				EventSeverity.Information,
				categoryName,
				message);
		}

		public static void Warning(string	categoryName, string message)
		{
			write( TraceSeverity.Medium,
				EventSeverity.Warning,
				categoryName,
				message);
		}

		public static void Error(string	categoryName, string message)
		{
			write( TraceSeverity.High,
				EventSeverity.Error,
				categoryName,
				message);
		}

		public static void ErrorCritical(string	categoryName, string message)
		{
			write( TraceSeverity.Unexpected,
				EventSeverity.ErrorCritical,
				categoryName,
				message);
		}

		/// <summary>
		/// Builds a new SPDiagnosticsCategory on every call from the caller's category name and the
		/// two severities, and writes with event id 0.
		/// </summary>
		static void write(TraceSeverity traceSeverity,
			EventSeverity eventSeverity,
			string	categoryName,
			string	message)
		{
			SPDiagnosticsService.Local.WriteTrace(
				0,
				new SPDiagnosticsCategory(categoryName, traceSeverity, eventSeverity),
				traceSeverity,
				message,
				null);
		}
	}
}
