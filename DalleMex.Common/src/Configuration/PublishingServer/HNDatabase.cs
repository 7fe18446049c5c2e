/*
 * Holds one database's configuration as a collection of named parameters, filled from every
 * attribute of a Database XML element. The typed properties read and write entries of that same
 * collection, so values set through them show up in the generic parameters, in placeholder
 * expansion and in the XML output. ToString(format) fills {database.…} placeholders in a template,
 * and ToXml writes the parameters back as a Database element.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using System.Text;
using System.Web.Services;
using System.Data.SqlClient;
using log4net;
using log4net.Config;

namespace DalleMex.Common.Configuration.PublishingServer
{
	/// <summary>
	/// Database configuration node class.
	/// </summary>
	public class HNDatabase
	{
		/// <summary>Database configuration parameters</summary>
		private HNParameterCollection _Parameters;
		/// <summary>Database configuration parameters</summary>
		public HNParameterCollection Parameters
		{
			// Returns the live collection, so changes made through it are seen by every property
			// and by ToXml.
			get { return _Parameters; }
		}

		/// <summary>Database configuration key</summary>
		public string Key
		{
			// Joins Type and Name with a dot, so Type "Sql" with Name "Main" gives "Sql.Main".
			get { return _Parameters["Type"] + "." + _Parameters["Name"]; }
		}

		/// <summary>Database type attribute value</summary>
		public string Type
		{
			get { return _Parameters["Type"]; }
			set { _Parameters["Type"] = value; }
		}

		/// <summary>Database name attribute value</summary>
		public string Name
		{
			get { return _Parameters["Name"]; }
			set { _Parameters["Name"] = value; }
		}

		/// <summary>Default reader stored procedure</summary>
		public string DefaultReader
		{
			get { return _Parameters["DefaultReader"]; }
			set { _Parameters["DefaultReader"] = value; }
		}

		/// <summary>Stage HTTP URL (directory)</summary>
		public string HttpUrlApproval
		{
			get { return _Parameters["HttpUrlApproval"]; }
			set { _Parameters["HttpUrlApproval"] = value; }
		}

		/// <summary>Production HTTP URL (directory)</summary>
		public string HttpUrlProduction
		{
			get { return _Parameters["HttpUrlProduction"]; }
			set { _Parameters["HttpUrlProduction"] = value; }
		}

		/// <summary>Stage SMTP definition file</summary>
		public string SmtpApprovalDefinitionFile
		{
			get { return _Parameters["SmtpApprovalDefinitionFile"]; }
			set { _Parameters["SmtpApprovalDefinitionFile"] = value; }
		}

		/// <summary>Production SMTP definition file</summary>
		public string SmtpProductionDefinitionFile
		{
			get { return _Parameters["SmtpProductionDefinitionFile"]; }
			set { _Parameters["SmtpProductionDefinitionFile"] = value; }
		}

		/// <summary>Class constructor</summary>
		public HNDatabase() { _Parameters = new HNParameterCollection(); }

		/// <summary>Class constructor</summary>
		public HNDatabase(System.Xml.XmlNode node)
		{
			// Every attribute of the node becomes a parameter; the parameterless constructor
			// starts with none.
			_Parameters = new HNParameterCollection(node.Attributes);
		}

		/// <summary>Display a text summary of the database configuration</summary>
		public override string ToString()
		{
			return string.Format("'{0}' ({1})", _Parameters["Name"], _Parameters["Type"]);
		}

		/// <summary>Display a text using additional params definitions</summary>
		public string ToString(string format)
		{
			// Generic parameter placeholders are expanded first. For
			// "{database.Parameters.Server}/x", p is 0 and ln is 21. The key runs to the first "}"
			// and is 28 characters long, and the name is the 6 characters after the prefix,
			// "Server".
			int p = format.IndexOf("{database.Parameters.");
			int ln = "{database.Parameters.".Length;
			string key;
			while (p > -1)
			{
				key = format.Substring(p);
				key = key.Substring(0, key.IndexOf("}") + 1);
				string name = key.Substring(ln, key.Length - ln - 1);
				string pval = Parameters[name];
				// A missing or empty parameter becomes an empty string, so its placeholder is
				// removed rather than left in the text.
				if (string.IsNullOrEmpty(pval)) pval = "";
				// Replace changes every occurrence of that placeholder at once. The search then
				// restarts from the beginning of the updated text.
				format = format.Replace(key, pval);
				p = format.IndexOf("{database.Parameters.");
			}
			// The fixed placeholders are checked only if some "{database." text remains after the
			// parameter pass.
			if (format.IndexOf("{database.") > -1)
			{
				key = "{database.Key}";
				if (format.IndexOf(key) > -1) format = format.Replace(key, Key);
				key = "{database.Type}";
				if (format.IndexOf(key) > -1) format = format.Replace(key, Type);
				key = "{database.Name}";
				if (format.IndexOf(key) > -1) format = format.Replace(key, Name);
				key = "{database.DefaultReader}";
				if (format.IndexOf(key) > -1) format = format.Replace(key, DefaultReader);
				key = "{database.HttpUrlApproval}";
				if (format.IndexOf(key) > -1) format = format.Replace(key, HttpUrlApproval);
				key = "{database.HttpUrlProduction}";
				if (format.IndexOf(key) > -1) format = format.Replace(key, HttpUrlProduction);
				key = "{database.SmtpApprovalDefinitionFile}";
				if (format.IndexOf(key) > -1) format = format.Replace(key, SmtpApprovalDefinitionFile);
				key = "{database.SmtpProductionDefinitionFile}";
				if (format.IndexOf(key) > -1) format = format.Replace(key, SmtpProductionDefinitionFile);
			}
			return format;
		}
		
		/// <summary>
		/// Writes each parameter as an attribute on its own line, indented one space more than the
		/// element. Values are encoded and wrapped in single quotes, and the element is closed with
		/// "/&gt;". An empty collection gives a bare "&lt;Database" element.
		/// </summary>
		public string ToXml(string indent)
		{
			StringBuilder sb = new StringBuilder();
			string NL = System.Environment.NewLine;
			string xindent = indent + " ";
			// Config settings
			sb.Append(indent).Append("<Database").Append(NL);
			foreach (System.Collections.DictionaryEntry de in _Parameters)
			{
				sb.Append(xindent).Append(de.Key).Append("='")
					.Append(HNWebTools.EncodeAttributeValue(de.Value)).Append("'").Append(NL);
			}
			sb.Append(indent).Append("/>").Append(NL);
			return sb.ToString();


		}
	}
}
