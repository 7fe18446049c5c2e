<%@ Page Language="c#" AutoEventWireup="false" Codebehind="HNS_HyperlinkDetectionWebForm.cs" Inherits="HNS.HNS_HyperlinkDetectionWebForm" %>
<%@ Register TagPrefix="uc1" TagName="WebUserControl1" Src="WebUserControl1.ascx" %>
<%@ Register TagPrefix="uc1" TagName="WebUserControl2" Src="WebUserControl2.ascx" %>
<!DOCTYPE HTML PUBLIC "-//W3C//DTD HTML 4.0 Transitional//EN">
<html>
<head><title>HNS schema editor - Hyperlink detection</title></head>
<body>
<form id="Form1" method="post" runat="server">
<uc1:WebUserControl2 id="WebUserControl21" runat="server"></uc1:WebUserControl2>
<table><tr><td valign="top"><uc1:WebUserControl1 id="WebUserControl11" runat="server"></uc1:WebUserControl1></td><td valign="top">
<h2>Hyperlink detection</h2>
<asp:Panel id="HNS_HyperlinkDetectionPanel" runat="server">
	<asp:ListBox id="HNS_HyperlinkDetectionListBox" runat="server" Rows="10" Width="500px"></asp:ListBox><br>
	<asp:Button id="HNS_HyperlinkDetectionAddButton" runat="server" Text="Add"></asp:Button>
	<asp:Button id="HNS_HyperlinkDetectionModifyButton" runat="server" Text="Modify"></asp:Button>
	<asp:Button id="HNS_HyperlinkDetectionRemoveButton" runat="server" Text="Remove"></asp:Button>
</asp:Panel>
</td></tr></table>
</form>
</body>
</html>
