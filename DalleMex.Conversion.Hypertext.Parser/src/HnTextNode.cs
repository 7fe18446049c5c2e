namespace DalleMex.Conversion.Hypertext.Parser
{
	/// <summary>
	/// A run of plain text; it is written escaped, with no tag and no indent.
	/// </summary>
	public class HnTextNode : HnNode
	{
		public override string TagName
		{
			get { return "#text"; }
		}

		protected string text;
		/// <summary>
		/// The matchers cut a node in place by setting its text.
		/// </summary>
		public string Text
		{
			get { return this.text; }
			set { this.text = value == null ? "" : value; }
		}

		public override string InnerText
		{
			get { return this.text; }
		}

		public HnTextNode(string text)
		{
			this.Text = text;
		}

		/// <summary>
		/// A text node has no children, so deep and shallow clones are the same copy; the
		/// revision id goes with it.
		/// </summary>
		internal override HnNode Clone(bool deep)
		{
			HnTextNode clone = new HnTextNode(this.text);
			clone.revisionId = this.revisionId;
			return clone;
		}

		public override string ToHnXml(string indent)
		{
			return HnTools.encode(this.text);
		}
	}
}
