<%@ Page Language="C#" Inherits="DalleMex.WSS.WCMS.Pages.hnfullscreenDefault, DalleMex.WSS.WCMS" MasterPageFile="~/_catalogs/masterpage/DalleMex.master" %>
<asp:Content ContentPlaceHolderID="PlaceHolderMain" runat="server">
<table>
<tr><td id="tdPubTitle" runat="server"></td></tr>
<tr><td id="block4" runat="server"></td></tr>
</table>
</asp:Content>
