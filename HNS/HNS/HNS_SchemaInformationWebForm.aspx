<%@ Page Language="c#" AutoEventWireup="false" Codebehind="HNS_SchemaInformationWebForm.aspx.cs" Inherits="HNS.HNS_SchemaInformationWebForm" %>
<%@ Register TagPrefix="uc1" TagName="WebUserControl1" Src="WebUserControl1.ascx" %>
<%@ Register TagPrefix="uc1" TagName="WebUserControl2" Src="WebUserControl2.ascx" %>
<!DOCTYPE HTML PUBLIC "-//W3C//DTD HTML 4.0 Transitional//EN">
<html>
<head><title>HNS schema editor - Schema information</title></head>
<body>
<form id="Form1" method="post" runat="server" enctype="multipart/form-data">
<uc1:WebUserControl2 id="WebUserControl21" runat="server"></uc1:WebUserControl2>
<table><tr><td valign="top"><uc1:WebUserControl1 id="WebUserControl11" runat="server"></uc1:WebUserControl1></td><td valign="top">
<h2>Schema information</h2>
<asp:Panel id="HNS_SchemaInformationPanel" runat="server">
	<asp:Label id="HNS_SchemaDescriptionLabel" runat="server">Description</asp:Label><br>
	<asp:TextBox id="HNS_SchemaDescriptionTB" runat="server" Columns="80"></asp:TextBox><br>
	Import a schema file (.xml): <input id="File1" type="file" runat="server">
	<asp:Button id="HNS_SchemaInformationImportBtn" runat="server" Text="Import"></asp:Button><br>
	<asp:HyperLink id="HL_XML_SOURCE" runat="server" Target="_blank"></asp:HyperLink><br>
	<asp:Label id="HNS_SchemaErrorLabel" runat="server" ForeColor="Red"></asp:Label>
</asp:Panel>
</td></tr></table>
</form>
</body>
</html>
