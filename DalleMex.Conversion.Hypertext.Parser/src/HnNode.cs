namespace DalleMex.Conversion.Hypertext.Parser
{
	/// <summary>
	/// Base class for DalleMex Node type.
	/// </summary>
	public abstract class HnNode
	{
		/// <summary>
		/// Used by split to walk from a text node up to the clone being split.
		/// </summary>
		internal HnNode ParentNode = null;
		/// <summary>
		/// Returns tag name used to represent object in XML.
		/// Example) The tag name for Image object is "img".
		/// </summary>
		public abstract string TagName {get;}
		protected string revisionId = null;
		
		/// <summary>
		/// Return the ID for this instance of the node. Should not be else reason to have this
		/// than for styles and such.
		/// </summary>
		public string RevisionId
		{
			set
			{
				this.revisionId = value;
			}
			get
			{
				return this.revisionId; 
			}
		}

		/// <summary>
		/// Gets the inner text.
		/// </summary>
		/// <value>The inner text.</value>
		public virtual string InnerText
		{
			get
			{
				return "";
			}
		}

		/// <summary>
		/// Gets the inner text with sound condition replaced by character.
		/// </summary>
		/// <value>The inner text sounded.</value>
		internal virtual string InnerTextPatterned
		{
			get
			{
				// Defaults to the plain inner text; subclasses can add sequence separators here
				// for the matchers to split on.
				return InnerText;
			}
		}

		/// <summary>
		/// Clones this instance.
		/// </summary>
		/// <param name="deep">if set to <c>true</c> [deep].</param>
		/// <returns></returns>
		internal abstract HnNode Clone(bool deep);

		/// <summary>
		/// Return XML representation of this object.
		/// </summary>
		/// <param name="indent">A string used to indent this element (use the empty string to suppress indent).</param>
		public abstract string ToHnXml(string indent);

		/// <summary>
		/// Return XML representation of this object (without indentation).
		/// </summary>
		public virtual string ToHnXml()
		{
			return ToHnXml("");
		}
	}
}
