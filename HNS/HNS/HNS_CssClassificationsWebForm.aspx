<%@ Page Language="c#" AutoEventWireup="false" Codebehind="HNS_CssClassificationsWebForm.aspx.cs" Inherits="HNS.WebForms.HNS_CssClassificationsWebForm" %>
<!DOCTYPE HTML PUBLIC "-//W3C//DTD HTML 4.0 Transitional//EN">
<html>
<head><title>HNS schema editor - Content classification</title></head>
<body>
<form id="Form1" method="post" runat="server">
<h2>Content classification</h2>
<asp:Panel id="HNS_ContentClassificationPanel" runat="server">
	<asp:Label id="HNS_ClassificationLb" runat="server">Paragraphs of this style get the CSS class below.</asp:Label><br>
	<asp:Label id="HNS_ContentClassificationMatcherLabel" runat="server">Style name</asp:Label>
	<asp:TextBox id="HNS_ContentClassificationIdentifyingMatcherTB" runat="server" Columns="40"></asp:TextBox>
</asp:Panel>
<asp:Panel id="HNS_CssClassificationPanel" runat="server">
	<asp:Label id="HNS_CssClassificationLabel" runat="server">CSS class</asp:Label>
	<asp:TextBox id="HNS_CssClassificationTB" runat="server" Columns="40"></asp:TextBox>
</asp:Panel>
<asp:Button id="HNS_ContentClassificationOkBut" runat="server" Text="OK"></asp:Button>
<asp:Button id="HNS_ContentClassificationCancelBut" runat="server" Text="Cancel"></asp:Button>
<asp:Label id="ErrorLabel" runat="server" ForeColor="Red"></asp:Label>
</form>
</body>
</html>
