/*
 * Holds the settings a Dallemex document directory is built from: a schema, a list of ancestors,
 * an output directory and a set of topic values. The four subdirectory paths are not stored but
 * derived on each read from OutputDirectoryPath, so they follow any later change of it. HnAncestor
 * is a plain holder of a level, a unid and a heading.
 */
namespace DalleMex.Conversion.Hypertext.Parser
{
	using System.Collections;
	using DalleMex.Schema.Model;

	/// <summary>
	/// This class contains all neccessary Settings to creat a 
	/// Dallemex Document directory
	/// </summary>
	public class HnDocumentSettings
	{
		// Class fields
		#region Class Fields
		HNSchema schema;
		/// <summary>
		/// Created empty by the constructor, so Ancestors is not null unless null is assigned
		/// through the property; as an ArrayList it does not restrict the type of its items.
		/// </summary>
		ArrayList ancestors;
		string outputDirectoryPath;

		/// <summary>
		/// Topic values are kept as strings, including Topic_Level, Topic_SeqNum and
		/// Topic_ChildSize, so no numeric check or conversion happens here.
		/// </summary>
		string topic_Unid;
		string topic_ParentUnid;
		string topic_Type;
		string topic_Heading;
		string rev_Heading;
		string topic_Level;
		string topic_SeqNum;
		string topic_MultiNum;
		string topic_ChildSize;
		bool topic_ContentContainsHeading;

		#endregion

		public HNSchema Schema { get{return schema;} set{schema = value;} }
		public ArrayList Ancestors { get{return ancestors;} set{ancestors = value;} }
		public string OutputDirectoryPath { get{return outputDirectoryPath;} set{outputDirectoryPath = value;} }
		/// <summary>
		/// Built on each read with Path.Combine, e.g. an output path "out" is joined with "res";
		/// Path.Combine throws ArgumentNullException if OutputDirectoryPath was never set.
		/// </summary>
		public string ResourcesSubDirectory { get{return System.IO.Path.Combine(this.outputDirectoryPath, "res");} }
		public string ImagesSubDirectory { get{return System.IO.Path.Combine(this.outputDirectoryPath, "images");} }
		public string ThumbNailsSubDirectory { get{return System.IO.Path.Combine(this.outputDirectoryPath, "thumb");} }
		public string SearchDataSubDirectory { get{return System.IO.Path.Combine(this.outputDirectoryPath, "search");} }
		public string Topic_Unid { get{return topic_Unid;} set{topic_Unid = value;} }
		public string Topic_ParentUnid { get{return topic_ParentUnid;} set{topic_ParentUnid = value;} }
		public string Topic_Type { get{return topic_Type;} set{topic_Type = value;} }
		public string Topic_Heading { get{return topic_Heading;} set{topic_Heading = value;} }
		public string Rev_Heading { get{return rev_Heading;} set{rev_Heading = value;} }
		public string Topic_Level { get{return topic_Level;} set{topic_Level = value;} }
		public string Topic_SeqNum {get{return topic_SeqNum;} set{topic_SeqNum = value;} }
		public string Topic_MultiNum { get{return topic_MultiNum;} set{topic_MultiNum = value;} }
		public string Topic_ChildSize { get{return topic_ChildSize;} set{topic_ChildSize = value;} }
		public bool Topic_ContentContainsHeading { get{return topic_ContentContainsHeading;} set{topic_ContentContainsHeading = value;} }

		public HnDocumentSettings()
		{
			// Only the ancestor list is initialised; the other fields stay null, or false for the
			// heading flag, until set.
			ancestors = new ArrayList();
		}
	}
	
	/// <summary>
	/// This class contains all attributes for an ancestor
	/// </summary>
	public class HnAncestor
	{
		// Class fields
		#region Class Fields
		int level;
		string unid;
		string heading;
		#endregion
		
		public int Level { get { return level; } set { level = value; } }
		public string UnId { get { return unid; } set { unid = value; } }
		public string Heading { get { return heading; } set { heading = value; } }

	}

}
