namespace HNFieldMappingAdmin.Controls
{
    /// <summary>
    /// The info carries the referring source id and the clicked item text.
    /// </summary>
    public delegate void HnMenuItemClickEventHandler(object sender, HnMenuItemClickEventInfo info);
    /// <summary>
    /// The names after Body4 are the ones the HNFieldMappingAdmin pages use; each gives its own name as the style
    /// part of the CSS class. Normal and Hidden have bits of their own, as the pages OR them.
    /// </summary>
    public enum HnStyles { Heading1, Heading2, Heading3, Body1, Body2, Body3, Body4,
        Default, None, Section1, AttributeSection, Group, Group2, Single, Panel1, BlueTextBoldBig,
        Normal = 0x100, Hidden = 0x200, NormalHidden = Normal | Hidden };
    /// <summary>
    /// Indent1 and Indent2, the names the HNFieldMappingAdmin pages use, stand for Level1 and Level2.
    /// </summary>
    public enum HnIndents { Level0, Level1, Level2, Level3, Level4, Indent1, Indent2 };
}
