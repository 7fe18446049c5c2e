<%@ Page Language="C#" Inherits="DalleMex.WSS.WCMS.Pages.start2, DalleMex.WSS.WCMS" MasterPageFile="~/_catalogs/masterpage/DalleMex.master" %>
<asp:Content ContentPlaceHolderID="PlaceHolderMain" runat="server">
<img id="imgHnSpePack" runat="server" alt="DalleMex" />
<a id="lHelpPage" runat="server">Help</a>
</asp:Content>
