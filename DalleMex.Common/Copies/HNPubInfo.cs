/*
 * Plain holder of one document's publishing fields; the full constructor assigns each argument to
 * the matching public field.
 */
namespace DalleMex.Common
{
	public class HNPubInfo
	{
		public string Doc_Unid;
		public string Topic_Type;
		public string Doc_Heading;
		public int Doc_SorterHeading;
		public string Doc_Number;

		public HNPubInfo()
		{
		}

		public HNPubInfo(string doc_Unid, string topic_Type, string doc_Heading, int doc_SorterHeading, string doc_Number)
		{	this.Doc_Unid = doc_Unid;
			this.Topic_Type = topic_Type;
			this.Doc_Heading = doc_Heading;
			this.Doc_SorterHeading = doc_SorterHeading;
			this.Doc_Number = doc_Number;
		}
	}
}
