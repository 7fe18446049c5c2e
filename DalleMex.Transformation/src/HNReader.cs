namespace DalleMex.Transformation
{
    /// <summary>
    /// This defines an HNReader object.
    /// </summary>
    public class HNReader
    {
        #region Variables
        /// <summary>
        /// Filled from the inner text of a readers/value element in the topic XML.
        /// </summary>
        public string Name;
        #endregion

        #region constructor for HNReader object
        /// <summary>
        /// Constructor
        /// </summary>
        public HNReader()
        {
        }
        /// <summary>
        /// Constructor with parameters
        /// </summary>
        public HNReader(string name)
        {
            Name = name;
        }
        #endregion
    }
}
