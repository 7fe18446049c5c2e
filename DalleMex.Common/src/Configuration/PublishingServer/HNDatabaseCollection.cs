using System;
using System.Xml;
using System.Text;
using System.Collections;

namespace DalleMex.Common.Configuration.PublishingServer
{
	/// <summary>
	/// Summary description for HNDatabaseCollection.
	/// </summary>
	public class HNDatabaseCollection
	{
		#region Internal Collections

		private Hashtable databases = new Hashtable();
		#endregion
		#region Constructors
		/// <summary>
		/// Constructs and initializes a new instance of this class needed for dynamicly processing.
		/// </summary>		
		public HNDatabaseCollection()
		{
			
		}
		/// <summary>
		/// Constructs and initializes a new instance of this class from the "DallemexConfiguration/PublishingServer/Databases" configuration XML element.
		/// </summary>
		/// <param name="node">The XML node for the "DallemexConfiguration/PublishingServer/Databases" configuration XML element</param>		
		public HNDatabaseCollection(XmlNode node)
		{
			XmlNodeList dbNodes = node.SelectNodes("Database");
			HNDatabase database;
			for (int i = 0; i < dbNodes.Count; i++)
			{
				database = new HNDatabase(dbNodes[i]);
				databases.Add(database.Key, database);
			}
		}
		#endregion
		#region Public Methods

		/// <summary>
		/// Gets the database corresponding to its unique key.
		/// </summary>
		/// <param name="key">The database's unique key</param>
		/// <returns>The <see cref="DalleMex.Common.Configuration.PublishingServer.HNDatabase"/> corresponding with the key passed in.</returns>
		public HNDatabase this[string key]
		{
			get {return databases.ContainsKey(key) ? (HNDatabase)databases[key] : null;}
			set {databases[key] = value;}
		}						
		/// <summary>
		/// Gets the database and its key value along with the xml indention to output to an XML-based schema format.
		/// </summary>
		/// <param name="indent">The text to use to indent the returned XML statement.<see cref="System.String"/></param>
		/// <returns>The XML-based schema - <see cref="System.String"/></returns>		
		public String ToXml(string indent)
		{
			StringBuilder xml = new StringBuilder();
			string lineBreak = Environment.NewLine;
			string indentPlus = indent + " ";
			xml.Append(indent).Append("<Databases>").Append(lineBreak);
			
			
			foreach (DictionaryEntry kvp in databases)
			{
				xml.Append(((HNDatabase)databases[kvp.Key]).ToXml(indentPlus));
			}

			xml.Append(indent).Append("</Databases>").Append(lineBreak);
		  
			return xml.ToString();
		}					
				
				
		#endregion
	}
}
