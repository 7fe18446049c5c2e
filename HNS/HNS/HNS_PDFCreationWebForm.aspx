<%@ Page Language="c#" AutoEventWireup="false" Codebehind="HNS_PDFCreationWebForm.aspx.cs" Inherits="HNS.HNS_PDFCreationWebForm" %>
<%@ Register TagPrefix="uc1" TagName="WebUserControl1" Src="WebUserControl1.ascx" %>
<%@ Register TagPrefix="uc1" TagName="WebUserControl2" Src="WebUserControl2.ascx" %>
<!DOCTYPE HTML PUBLIC "-//W3C//DTD HTML 4.0 Transitional//EN">
<html>
<head><title>HNS schema editor - PDF creation</title></head>
<body>
<form id="Form1" method="post" runat="server">
<uc1:WebUserControl2 id="WebUserControl21" runat="server"></uc1:WebUserControl2>
<table><tr><td valign="top"><uc1:WebUserControl1 id="WebUserControl11" runat="server"></uc1:WebUserControl1></td><td valign="top">
<h2>PDF creation</h2>
<asp:Panel id="HNS_PDFCreationPanel" runat="server">
	<table>
		<tr><td><asp:Label id="HNS_PDFCreationJobOptionsLabel" runat="server">Job options</asp:Label></td>
			<td><asp:DropDownList id="HNS_PDFCreationJobOptionsDropDownList" runat="server"></asp:DropDownList></td></tr>
		<tr><td><asp:Label id="HNS_PDFCreationPostScriptPrinterLabel" runat="server">PostScript printer</asp:Label></td>
			<td><asp:DropDownList id="HNS_PDFCreationPostScriptPrinterDropDownList" runat="server" AutoPostBack="True"></asp:DropDownList></td></tr>
		<tr><td><asp:Label id="HNS_PDFCreationWatermarkingLabel" runat="server">Watermarking</asp:Label></td>
			<td><asp:RadioButton id="HNS_PDFCreationWatermarkingDiableRadio" runat="server" Text="Disable" GroupName="Watermarking" AutoPostBack="True"></asp:RadioButton>
				<asp:RadioButton id="HNS_PDFCreationWatermarkingEnableRadio" runat="server" Text="Enable" GroupName="Watermarking" AutoPostBack="True"></asp:RadioButton>
				<asp:Label id="HNS_ErrorLl" runat="server" ForeColor="Red"></asp:Label></td></tr>
		<tr><td><asp:Label id="HNS_PDFCreationWatermarkingUsageLabel" runat="server">Watermark on</asp:Label></td>
			<td><asp:RadioButton id="HNS_PDFCreationWatermarkingUsageAllPagesRadio" runat="server" Text="All pages" GroupName="Usage" AutoPostBack="True"></asp:RadioButton>
				<asp:RadioButton id="HNS_PDFCreationWatermarkingUsageAllPagesExceptFirstPage" runat="server" Text="All pages but the first" GroupName="Usage" AutoPostBack="True"></asp:RadioButton>
				<asp:RadioButton id="HNS_PDFCreationWatermarkingUsageFirstPageOnlyRadio" runat="server" Text="First page only" GroupName="Usage" AutoPostBack="True"></asp:RadioButton></td></tr>
		<tr><td><asp:Label id="HNS_PDFCreationWatermarkingTemplatePortraitLabel" runat="server">Portrait template</asp:Label></td>
			<td><asp:DropDownList id="HNS_PDFCreationWatermarkingTemplatePortraitDropDownList" runat="server"></asp:DropDownList></td></tr>
		<tr><td><asp:Label id="HNS_PDFCreationWatermarkingTemplateLandscapeLabel" runat="server">Landscape template</asp:Label></td>
			<td><asp:DropDownList id="HNS_WatermarkingTemplateLandscapeDropDownList" runat="server"></asp:DropDownList></td></tr>
	</table>
	<asp:Label id="Message" runat="server" ForeColor="Red"></asp:Label>
</asp:Panel>
</td></tr></table>
</form>
</body>
</html>
