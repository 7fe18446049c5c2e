namespace DalleMex.Common.Transformation
{
    /// <summary>
    /// How the revisions of a document are applied. The configuration writes Accept/Reject/Show,
    /// the MasterIndex accept/reject/show and the Word task Accepted/Rejected/Detailed: the names
    /// of one mode share its value, and Accept is the default.
    /// </summary>
    public enum HNRevisionModes
    {
        Accept = 0,
        Reject = 1,
        Show = 2,
        accept = Accept,
        reject = Reject,
        show = Show,
        Accepted = Accept,
        Rejected = Reject,
        Detailed = Show
    }
}
