/*
 * Holds string constants: the names of document, publication and folder actions, and the three
 * choices for a publish option.
 */
namespace DalleMex.Common
{
    public class HNSoapActions
    {
        public const string DocDelete = "DocDelete";
        public const string PubDelete = "PubDelete";
        public const string FolderDelete = "FolderDelete";
        public const string Publish = "Publish";
        public const string PublishMeta = "PublishMeta";
        public const string Approve = "Approve";
    }

    /// <summary>
    /// Each constant's value equals its own name.
    /// </summary>
    public class HNPublishOptions
    {
        public const string Accept = "Accept";
        public const string Reject = "Reject";
        public const string Show = "Show";
    }
}
