<%@ Page Language="c#" AutoEventWireup="false" Codebehind="HNS_PublicationHeaderWebForm.aspx.cs" Inherits="HNS.HNS_PublicationHeaderWebForm" %>
<%@ Register TagPrefix="uc1" TagName="WebUserControl1" Src="WebUserControl1.ascx" %>
<%@ Register TagPrefix="uc1" TagName="WebUserControl2" Src="WebUserControl2.ascx" %>
<!DOCTYPE HTML PUBLIC "-//W3C//DTD HTML 4.0 Transitional//EN">
<html>
<head><title>HNS schema editor - Publication header</title></head>
<body>
<form id="Form1" method="post" runat="server">
<uc1:WebUserControl2 id="WebUserControl21" runat="server"></uc1:WebUserControl2>
<table><tr><td valign="top"><uc1:WebUserControl1 id="WebUserControl11" runat="server"></uc1:WebUserControl1></td><td valign="top">
<h2>Publication header</h2>
<asp:Panel id="HNS_PublicationHeaderPanel" runat="server">
	<asp:Label id="HNS_PublicationHeaderDocTitleLabel" runat="server">"About this document" title</asp:Label>
	<asp:TextBox id="HNS_AboutDocumentTitleTextBox" runat="server" Columns="50"></asp:TextBox>
</asp:Panel>
</td></tr></table>
</form>
</body>
</html>
