<%@ Page Language="c#" AutoEventWireup="false" Codebehind="HNS_ImageManagementWebForm.cs" Inherits="HNS.HNS_ImageManagementWebForm" %>
<%@ Register TagPrefix="uc1" TagName="WebUserControl1" Src="WebUserControl1.ascx" %>
<%@ Register TagPrefix="uc1" TagName="WebUserControl2" Src="WebUserControl2.ascx" %>
<!DOCTYPE HTML PUBLIC "-//W3C//DTD HTML 4.0 Transitional//EN">
<html>
<head><title>HNS schema editor - Image management</title></head>
<body>
<form id="Form1" method="post" runat="server">
<uc1:WebUserControl2 id="WebUserControl21" runat="server"></uc1:WebUserControl2>
<table><tr><td valign="top"><uc1:WebUserControl1 id="WebUserControl11" runat="server"></uc1:WebUserControl1></td><td valign="top">
<h2>Image management</h2>
<asp:Panel id="HNS_ImageManagementPanel" runat="server">
	<table>
		<tr><td><asp:Label id="HNS_ImageMaximumWidthLabel" runat="server">Maximum width</asp:Label></td>
			<td><asp:TextBox id="HNS_ImageMaximumWidthTextBox" runat="server" Columns="6"></asp:TextBox>
				<asp:RegularExpressionValidator id="ImageMaxWidthValidator" runat="server" ControlToValidate="HNS_ImageMaximumWidthTextBox"
					ValidationExpression="\d+" ErrorMessage="Enter a number of pixels"></asp:RegularExpressionValidator></td></tr>
		<tr><td><asp:Label id="HNS_UseMetafileLabel" runat="server">Use metafile</asp:Label></td>
			<td><asp:CheckBox id="HNS_UseMetafileCheckBox" runat="server"></asp:CheckBox></td></tr>
		<tr><td><asp:Label id="HNS_ImageResolutionLabel" runat="server">Resolution (dpi)</asp:Label></td>
			<td><asp:TextBox id="HNS_ImageResolutionTextBox" runat="server" Columns="6"></asp:TextBox>
				<asp:RegularExpressionValidator id="ImageResolutionValidator" runat="server" ControlToValidate="HNS_ImageResolutionTextBox"
					ValidationExpression="\d+" ErrorMessage="Enter a number of dots per inch"></asp:RegularExpressionValidator></td></tr>
		<tr><td><asp:Label id="HNS_ImagePaletteLabel" runat="server">Palette</asp:Label></td>
			<td><asp:DropDownList id="HNS_ImagePaletteDropDownList" runat="server">
					<asp:ListItem>Optimized</asp:ListItem>
					<asp:ListItem>Web</asp:ListItem>
					<asp:ListItem>System</asp:ListItem>
					<asp:ListItem>Grayscale</asp:ListItem>
				</asp:DropDownList></td></tr>
		<tr><td><asp:Label id="HNS_ImageDitheringLabel" runat="server">Dithering</asp:Label></td>
			<td><asp:DropDownList id="HNS_ImageDitheringDropDownList" runat="server">
					<asp:ListItem>None</asp:ListItem>
					<asp:ListItem>Ordered</asp:ListItem>
					<asp:ListItem>Error diffusion</asp:ListItem>
				</asp:DropDownList></td></tr>
		<tr><td><asp:Label id="HNS_ImageBitsPerPixelLabel" runat="server">Bits per pixel</asp:Label></td>
			<td><asp:DropDownList id="HNS_ImageBitsPerPixelDropDownList" runat="server">
					<asp:ListItem>1</asp:ListItem>
					<asp:ListItem>4</asp:ListItem>
					<asp:ListItem>8</asp:ListItem>
					<asp:ListItem>24</asp:ListItem>
				</asp:DropDownList></td></tr>
		<tr><td><asp:Label id="HNS_Publish_ThumbNailsLabel" runat="server">Publish thumbnails</asp:Label></td>
			<td><asp:CheckBox id="HNS_ThumbNailsCheckBox" runat="server" AutoPostBack="True"></asp:CheckBox></td></tr>
		<tr><td><asp:Label id="HNS_ThumbNailWidthLabel" runat="server">Thumbnail width</asp:Label></td>
			<td><asp:TextBox id="HNS_ThumbNailWidthTextBox" runat="server" Columns="6"></asp:TextBox>
				<asp:RegularExpressionValidator id="ThumbNailWidthValidator" runat="server" ControlToValidate="HNS_ThumbNailWidthTextBox"
					ValidationExpression="\d+" ErrorMessage="Enter a number of pixels"></asp:RegularExpressionValidator></td></tr>
		<tr><td><asp:Label id="HNS_ThumbNailHeightLabel" runat="server">Thumbnail height</asp:Label></td>
			<td><asp:TextBox id="HNS_ThumbNailHeightTextBox" runat="server" Columns="6"></asp:TextBox>
				<asp:RegularExpressionValidator id="ThumbNailHeightValidator" runat="server" ControlToValidate="HNS_ThumbNailHeightTextBox"
					ValidationExpression="\d+" ErrorMessage="Enter a number of pixels"></asp:RegularExpressionValidator></td></tr>
	</table>
</asp:Panel>
</td></tr></table>
</form>
</body>
</html>
