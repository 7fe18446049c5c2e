namespace DalleMex.Schema.Model
{
	/// <summary>
	/// This class defines the matcher.
	/// </summary>
	public class HNMatcher
	{
        /// <summary>
        /// Set by each subclass constructor. The base class leaves it null, so ToString returns
        /// null for a plain HNMatcher.
        /// </summary>
        public string MatcherType;


        /// <summary>
        /// This ToString() method is only used to display the object 
        /// and should not be used for XML serialization.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
		{
            return MatcherType;
		}
		/// <summary>
		/// Create XML from the class.
		/// </summary>
		/// <returns></returns>
		public virtual string ToXmlString(string indent)
		{
            // Unlike the subclasses, this appends no newline. The type "none" is not recognised by
            // any loader shown, so it is skipped on reload.
            return indent + "<matcher type=\"none\" />";
		}

	    public HNMatcher()
	    {
	    }
	} // public class HNMatcher
} // namespace DalleMex.
