namespace HNFieldMappingAdmin.Controls
{
    /// <summary>
    /// The info carries the referring source id and the clicked item text.
    /// </summary>
    public delegate void HnMenuItemClickEventHandler(object sender, HnMenuItemClickEventInfo info);
    public enum HnStyles { Heading1, Heading2, Heading3, Body1, Body2, Body3, Body4 };
    public enum HnIndents { Level0, Level1, Level2, Level3, Level4 };
}
