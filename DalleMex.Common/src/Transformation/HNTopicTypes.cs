namespace DalleMex.Common.Transformation
{
    /// <summary>
    /// How the topic of a format is stored: as a binary file, as native HTML or as hypertext.
    /// </summary>
    public enum HNTopicTypes
    {
        Binary,
        Native,
        Hypertext
    }
}
