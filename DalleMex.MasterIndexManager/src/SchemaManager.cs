/*
 * Stores and retrieves XML schema documents by name in the MI_SCHEMA table, opening a new
 * SqlConnection from the ConString app setting on each call. Each method first clears the static
 * LastExecutionMessage. Instead of throwing, it catches any exception, appends the message there
 * and returns a fallback value. Because the message is static, it is shared by all instances, so
 * callers have to read it right after the call they are checking.
 */
using System;
using System.Data;
using System.Data.Sql;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Configuration;
using System.Xml;

namespace DalleMex.MasterIndexManager
{
	public class SchemaManager
	{
		public SchemaManager()
		{
		}

		public static string ConnectionString="";
		/// <summary>
		/// Empty after a successful call; after a failure it holds "ERROR: ..." text naming the
		/// operation and the exception message.
		/// </summary>
		public static string LastExecutionMessage="";

		/// <summary>
		/// Returns the schema names in ascending order; on failure the returned view has no table
		/// attached.
		/// </summary>
		public DataView GetAvailableSchemas()
		{
			LastExecutionMessage="";

			SqlConnection sqc=null;
			DataView dv = new DataView();
			DataSet ds = new DataSet();
     
			try
			{
				string tmpConn = ConfigurationSettings.AppSettings["ConString"];
				sqc = new SqlConnection(tmpConn);
				SqlCommand rc= new SqlCommand("SELECT SCHEMA_NAME FROM MI_SCHEMA ORDER BY SCHEMA_NAME",sqc);
				sqc.Open();

				SqlDataAdapter da = new SqlDataAdapter(rc);
				da.Fill(ds,"MI_SCHEMAS");
				dv.Table = ds.Tables["MI_SCHEMAS"];

				return dv;

			}
			catch (Exception e)
			{
				LastExecutionMessage+="ERROR: Get Schemas: "+e.Message;
			}
			finally
			{
				if ( (sqc!=null) && (sqc.State==ConnectionState.Open))
					sqc.Close();
			}
			return dv;
		}


		/// <summary>
		/// Concatenates the first column of every returned row before parsing. If no row matches,
		/// the empty string fails LoadXml, the error is recorded, and an empty XmlDocument with a
		/// null DocumentElement is returned.
		/// </summary>
		public XmlDocument GetSchema(string schemaName)
		{
			LastExecutionMessage="";

			SqlConnection sqc=null;
			SqlDataReader sdr=null;
			XmlDocument xd = new XmlDocument();
     
			try
			{
				string tmpConn = ConfigurationSettings.AppSettings["ConString"];
				sqc = new SqlConnection(tmpConn);
				SqlCommand rc= new SqlCommand("SELECT SCHEMA_DATA FROM MI_SCHEMA WHERE SCHEMA_NAME=@schemaName",sqc);
				// A null name is sent as an empty string rather than as DBNull.
				rc.Parameters.AddWithValue("@schemaName", schemaName ?? "");
				sqc.Open();

				sdr = rc.ExecuteReader();
				string xmlData="";
				while (sdr.Read())
					xmlData+=sdr.GetString(0);

				xd.LoadXml(xmlData);

			}
			catch (Exception e)
			{
				LastExecutionMessage+="ERROR: Get Schema: "+e.Message;
			}
			finally
			{
				if ( (sdr!=null) && (!sdr.IsClosed))
					sdr.Close();
				if ( (sqc!=null) && (sqc.State==ConnectionState.Open))
					sqc.Close();
			}

			return xd;
		}

		
		/// <summary>
		/// Returns true whenever the statement runs, even if no row had that name, since the
		/// affected-row count is ignored.
		/// </summary>
		public bool DeleteSchema(string schemaName)
		{
			LastExecutionMessage="";

			SqlConnection sqc=null;
			
			try
			{
				string tmpConn = ConfigurationSettings.AppSettings["ConString"];
				sqc = new SqlConnection(tmpConn);
				SqlCommand rc= new SqlCommand("DELETE FROM MI_SCHEMA WHERE SCHEMA_NAME=@schemaName",sqc);
				rc.Parameters.AddWithValue("@schemaName", schemaName ?? "");
				sqc.Open();


				rc.ExecuteNonQuery();


				return true;
			}
			catch (Exception e)
			{
				LastExecutionMessage+="ERROR: Delete Schema: "+e.Message;
			}
			finally
			{
				if ( (sqc!=null) && (sqc.State==ConnectionState.Open))
					sqc.Close();
			}

			return false;
		}

		/// <summary>
		/// Returns false on any exception, with the reason in LastExecutionMessage. The XML text is
		/// stored as given, without checking that it parses.
		/// </summary>
		public bool InsertSchema(string schemaName, string schemaXml)
		{
			LastExecutionMessage="";

			SqlConnection sqc=null;
			
			try
			{
				string tmpConn = ConfigurationSettings.AppSettings["ConString"];
				sqc = new SqlConnection(tmpConn);
				SqlCommand rc= new SqlCommand("INSERT INTO MI_SCHEMA (SCHEMA_NAME, SCHEMA_DATA) VALUES(@schemaName,@schemaXml) ",sqc);
				rc.Parameters.AddWithValue("@schemaName", schemaName ?? "");
				rc.Parameters.AddWithValue("@schemaXml", schemaXml ?? "");
				sqc.Open();


				rc.ExecuteNonQuery();


				return true;
			}
			catch (Exception e)
			{
				LastExecutionMessage+="ERROR: Insert Schema: "+e.Message;
			}
			finally
			{
				if ( (sqc!=null) && (sqc.State==ConnectionState.Open))
					sqc.Close();
			}

			return false;
		}

	
	}
}
