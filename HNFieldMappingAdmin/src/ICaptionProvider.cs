/*
 * Contract for supplying an element's caption text, whether to show its enable check, its caption
 * menu and that menu's click handler.
 */
using HNFieldMappingAdmin.Controls;
using HNFieldMappingAdmin.Model;

namespace HNFieldMappingAdmin
{
    public interface ICaptionProvider
    {
        string GetCaptionText(HNElement hnElement);
        bool DisplayCaptionEnableCheck(HNElement hnElement);
        HnMenu CreateCaptionMenu(HNElement hnElement);
        HnMenuItemClickEventHandler OnCaptionMenuItemClick { get; }
    }
}
