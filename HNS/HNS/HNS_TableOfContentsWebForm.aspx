<%@ Page Language="c#" AutoEventWireup="false" Codebehind="HNS_TableOfContentsWebForm.aspx.cs" Inherits="HNS.HNS_TableOfContentsWebForm" %>
<%@ Register TagPrefix="uc1" TagName="WebUserControl1" Src="WebUserControl1.ascx" %>
<%@ Register TagPrefix="uc1" TagName="WebUserControl2" Src="WebUserControl2.ascx" %>
<!DOCTYPE HTML PUBLIC "-//W3C//DTD HTML 4.0 Transitional//EN">
<html>
<head><title>HNS schema editor - Table of contents</title></head>
<body>
<form id="Form1" method="post" runat="server">
<uc1:WebUserControl2 id="WebUserControl21" runat="server"></uc1:WebUserControl2>
<table><tr><td valign="top"><uc1:WebUserControl1 id="WebUserControl11" runat="server"></uc1:WebUserControl1></td><td valign="top">
<h2>Table of contents</h2>
<asp:Panel id="HNS_TableOfContentsPanel" runat="server">
	<asp:Label id="HNS_TOCFrontMatterLabel" runat="server">Front matter topic title</asp:Label>
	<asp:TextBox id="HNS_TableOfContentsTextBox" runat="server" Columns="50"></asp:TextBox><br>
	Break levels<br>
	<asp:ListBox id="HNS_TableOfContentsListBox" runat="server" Rows="8" Width="500px"></asp:ListBox><br>
	<asp:Button id="HNS_TableOfContentsAddButton" runat="server" Text="Add"></asp:Button>
	<asp:Button id="HNS_TableOfContentsModifyButton" runat="server" Text="Modify"></asp:Button>
	<asp:Button id="HNS_TableOfContentsRemoveButton" runat="server" Text="Remove"></asp:Button>
	<asp:Button id="HNS_TableOfContentsMoveupButton" runat="server" Text="Up"></asp:Button>
	<asp:Button id="HNS_TableOfContentsMoveDownButton" runat="server" Text="Down"></asp:Button>
</asp:Panel>
</td></tr></table>
</form>
</body>
</html>
