<%@ Page Language="C#" Inherits="DalleMex.WSS.WCMS.Pages.defaultPage, DalleMex.WSS.WCMS" MasterPageFile="~/_catalogs/masterpage/DalleMex.master" %>
<asp:Content ContentPlaceHolderID="PlaceHolderMain" runat="server">
<table>
<tr><td id="tdPubCategory" runat="server"></td><td id="tdPrevNext" runat="server"></td><td><a id="lnkFullScreen" runat="server">Full screen</a></td></tr>
</table>
<asp:Menu id="NavigationMenuBottomLeft" runat="server" Orientation="Horizontal">
<Items>
<asp:MenuItem Text="Author" NavigateUrl="~/Intranet6/Publications/Pages/author.aspx" />
<asp:MenuItem Text="Category" NavigateUrl="~/Intranet6/Publications/Pages/category.aspx" />
<asp:MenuItem Text="Chronology" NavigateUrl="~/Intranet6/Publications/Pages/chronology.aspx" />
<asp:MenuItem Text="Title" NavigateUrl="~/Intranet6/Publications/Pages/title.aspx" />
</Items>
</asp:Menu>
</asp:Content>
