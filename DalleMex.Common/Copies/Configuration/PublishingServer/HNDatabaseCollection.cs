using System;
using System.Collections;
using System.Text;
using System.Xml;

namespace DalleMex.Common.Configuration.PublishingServer {
	public class HNDatabaseCollection {
		#region Private Fields
		private System.Collections.Hashtable databases = new System.Collections.Hashtable();
		#endregion

		public HNDatabaseCollection() {
		}

		/// <summary>
		/// Database elements are keyed by HNDatabase.Key; a duplicate key makes Hashtable.Add
		/// throw.
		/// </summary>
		public HNDatabaseCollection(XmlNode node) {
			// node is the <Databases> XML node
			XmlNodeList databaseNodes = node.SelectNodes("Database");
			for (int i=0; i<databaseNodes.Count; i++) {
				HNDatabase db = new HNDatabase(databaseNodes[i]);
				this.databases.Add(db.Key, db);
			}
		}

		#region Methods

		#region Properties

		/// <summary>
		/// Retrieve a HNDatabase by key.
		/// </summary>
		/// <remarks>This class enables a user to provide a synonym (key) for the database name, 
		/// thus avoiding the problem of different client machines configured to use differently named databases.</remarks>
		public HNDatabase this[string key] {
			get {
				// An unknown key returns null instead of throwing.
				return (HNDatabase) (databases.ContainsKey(key) ? databases[key] : null);
			}
			set {
				// Assigning replaces any entry with the same key or adds a new one.
				databases[key] = (HNDatabase) value;
			}
		}


		#endregion

		#region Methods.XML

		/// <summary>
		/// Generate the XML representation of this object and all its children.
		/// </summary>
		/// <param name="indent">the indentation prefixed to each line</param>
		/// <returns>an XML string representation of this object and all its children.</returns>
		public string ToXml(string indent) {
			// Convert the configuration to an exportable XML snippet
			StringBuilder sb = new StringBuilder();	// The XML dump for the setting
			string nl = Environment.NewLine;
			string indent1 = indent + " ";

			sb.Append(indent).Append("<Databases>").Append(nl);
			// Hashtable enumeration order is not fixed, so databases may be written in a different
			// order than they were read.
			foreach (DictionaryEntry de in databases) {
				sb.Append(((HNDatabase)databases[de.Key]).ToXml(indent1));
			}				
			sb.Append(indent).Append("</Databases>").Append(nl);					

			return sb.ToString();
		}

		#endregion

		#endregion

	}
}
