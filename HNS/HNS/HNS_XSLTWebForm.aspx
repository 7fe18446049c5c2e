<%@ Page Language="c#" AutoEventWireup="false" Codebehind="HNS_XSLTWebForm.aspx.cs" Inherits="HNS.HNS_XSLTWebForm" %>
<%@ Register TagPrefix="uc1" TagName="WebUserControl1" Src="WebUserControl1.ascx" %>
<%@ Register TagPrefix="uc1" TagName="WebUserControl2" Src="WebUserControl2.ascx" %>
<!DOCTYPE HTML PUBLIC "-//W3C//DTD HTML 4.0 Transitional//EN">
<html>
<head><title>HNS schema editor - XSLT</title></head>
<body>
<form id="Form1" method="post" runat="server">
<uc1:WebUserControl2 id="WebUserControl21" runat="server"></uc1:WebUserControl2>
<table><tr><td valign="top"><uc1:WebUserControl1 id="WebUserControl11" runat="server"></uc1:WebUserControl1></td><td valign="top">
<h2>XSLT</h2>
<asp:Panel id="HNS_XSLTPanel" runat="server">
	<asp:Label id="HNS_XSLTTransformationSpecificationLabel" runat="server">Transformation</asp:Label>
	<asp:DropDownList id="HNS_XSLTDropDownList" runat="server"></asp:DropDownList><br>
	<asp:Label id="Message" runat="server" ForeColor="Red"></asp:Label>
</asp:Panel>
</td></tr></table>
</form>
</body>
</html>
