/*
 * Reads the MI_LOG rows of one document into a Logs collection, newest first by LOG_DATE and then
 * by LOG_NUMBER. Both overloads share the static ConnectionString, which is loaded from the
 * ConString app setting when it is empty. They also share the static LastExecutionMessage, which
 * each call clears and sets to an "ERROR: " text when the query fails. A failed call still returns
 * a Logs collection, empty or holding the rows read before the failure, so callers must check
 * LastExecutionMessage to tell a failure from no rows.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Configuration;

namespace DalleMex.MasterIndexManager{
	public class LogManager{
		/// <summary>
		/// Connection String to the database.
		/// </summary>
		public static string ConnectionString = "";
		public static string LastExecutionMessage = "";
		/// <summary>
		/// Returns all log rows for docID; a null docID is sent as an empty string so the parameter
		/// always carries a value.
		/// </summary>
		public static Logs GetQueueEntryLog(string docID){
			LastExecutionMessage = "";
			Logs oLogs = new Logs();
			LastExecutionMessage = "";
			if(ConnectionString.Length == 0)
				ConnectionString = ConfigurationSettings.AppSettings["ConString"];
			SqlConnection oConnection = new SqlConnection(ConnectionString);
			string strSql = "Select PUB_DATE, PUB_ACTION, AUDIENCE, EFFECTIVE, LOG_DATE, LOG_TYPE, LOG_INFO, LOG_NUMBER From MI_LOG Where DOC_ID=@docID ORDER BY LOG_DATE DESC, LOG_NUMBER DESC";
			SqlCommand oCommand = new SqlCommand(strSql, oConnection);
			oCommand.Parameters.AddWithValue("@docID", docID ?? "");
			try{
				oConnection.Open();
				SqlDataReader dr = oCommand.ExecuteReader();
				while(dr.Read()){
					Log oLog = new Log();
					// Ordinals follow the SELECT column order. Dates and the EFFECTIVE flag become
					// strings in the current culture's format. A NULL in any column throws, which
					// ends the loop through the catch block.
					oLog.PublicationDate = dr.GetDateTime(0).ToString();
					oLog.PublicationAction = dr.GetString(1);
					oLog.Audience = dr.GetString(2);
					oLog.Effective = dr.GetBoolean(3).ToString();
					oLog.Date = dr.GetDateTime(4).ToString();
					oLog.Type = dr.GetInt16(5);
					oLog.Info = dr.GetString(6);
					oLog.Number = dr.GetInt16(7);
					oLogs.Add(oLog);
				}
				dr.Close();
			}catch(Exception e){
				LastExecutionMessage =  "ERROR: " + e.Message;
			}finally{
				oConnection.Close();
			}
			return oLogs;
		}
		/// <summary>
		/// Narrows the first overload to one publication entry. date is compared with PUB_DATE
		/// converted using SQL Server style 121, so it must be text in the form yyyy-mm-dd
		/// hh:mi:ss.mmm to match. effective is converted by the server to the flag's type.
		/// </summary>
		public static Logs GetQueueEntryLog(string docID, string date, string pubAction, string audience, string effective){
			LastExecutionMessage = "";
			Logs oLogs = new Logs();
			LastExecutionMessage = "";
			if(ConnectionString.Length == 0)
				ConnectionString = System.Configuration.ConfigurationSettings.AppSettings["ConString"];
			SqlConnection oConnection = new SqlConnection(ConnectionString);
			string strSql = "Select PUB_DATE, PUB_ACTION, AUDIENCE, EFFECTIVE, LOG_DATE, LOG_TYPE, LOG_INFO, LOG_NUMBER From MI_LOG Where DOC_ID=@docID And Convert( VARCHAR,PUB_DATE,121)=@date And PUB_ACTION=@pubAction And AUDIENCE=@audience And EFFECTIVE =@effective ORDER BY LOG_DATE DESC, LOG_NUMBER DESC";
			SqlCommand oCommand = new SqlCommand(strSql, oConnection);
			oCommand.Parameters.AddWithValue("@docID", docID ?? "");
			oCommand.Parameters.AddWithValue("@date", date ?? "");
			oCommand.Parameters.AddWithValue("@pubAction", pubAction ?? "");
			oCommand.Parameters.AddWithValue("@audience", audience ?? "");
			oCommand.Parameters.AddWithValue("@effective", effective ?? "");
			try{
				oConnection.Open();
				SqlDataReader dr = oCommand.ExecuteReader();
				while(dr.Read()){
					Log oLog = new Log();
					oLog.PublicationDate = dr.GetDateTime(0).ToString();
					oLog.PublicationAction = dr.GetString(1);
					oLog.Audience = dr.GetString(2);
					oLog.Effective = dr.GetBoolean(3).ToString();
					oLog.Date = dr.GetDateTime(4).ToString();
					oLog.Type = dr.GetInt16(5);
					oLog.Info = dr.GetString(6);
					oLog.Number = dr.GetInt16(7);
					oLogs.Add(oLog);
				}
				dr.Close();
			}catch(Exception e){
				LastExecutionMessage =  "ERROR: " + e.Message;
			}finally{
				oConnection.Close();
			}
			return oLogs;
		}
	}
}
