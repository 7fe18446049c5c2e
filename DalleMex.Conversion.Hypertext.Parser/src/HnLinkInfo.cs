namespace DalleMex.Conversion.Hypertext.Parser
{
	/// <summary>
	/// Class supporting the handling of information about links.
	/// </summary>
	/// <include file='Documentation/DocMain.xml' path='DocMain/Class[@name="HnLinkInfo"]/*' />
	public class HnLinkInfo
	{
		private string topicUnid;
		private string topicHash;

		/// <include file='Documentation/DocMain.xml' path='DocMain/Class[@name="HnLinkInfo"]/Member[@name="TopicUnid"]/*' />
		public string TopicUnid
		{
			get { return topicUnid; }
		}
		/// <include file='Documentation/DocMain.xml' path='DocMain/Class[@name="HnLinkInfo"]/Member[@name="TopicHash"]/*' />
		public string TopicHash
		{
			get { return topicHash; }
		}

		/// <include file='Documentation/DocMain.xml' path='DocMain/Class[@name="HnLinkInfo"]/Constructor[@name="HnLinkInfo"]/*' />
		public HnLinkInfo(string topicUnid, string topicHash)
		{
			this.topicUnid = topicUnid;
			this.topicHash = topicHash;
		}

	}
}
