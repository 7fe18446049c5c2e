<%@ Page Language="c#" AutoEventWireup="false" Codebehind="HNS_MDDefaultValuesWebForm.cs" Inherits="HNS.WebForms.HNS_MDDefaultValuesWebForm" %>
<!DOCTYPE HTML PUBLIC "-//W3C//DTD HTML 4.0 Transitional//EN">
<html>
<head><title>HNS schema editor - Metadata default value</title></head>
<body>
<form id="Form1" method="post" runat="server">
<h2>Metadata default value</h2>
<asp:Label id="HNS_DefaultValuesLb" runat="server">A field published with this value when the document gives none.</asp:Label>
<asp:Panel id="HNS_MetaDataDefaultsPanel" runat="server">
	<table>
		<tr><td><asp:Label id="HNS_MetaDataDefaultsNameLabel" runat="server">Name</asp:Label></td>
			<td><asp:TextBox id="HNS_MetaDataDefaultsNameTB" runat="server" Columns="40"></asp:TextBox></td></tr>
		<tr><td><asp:Label id="HNS_MetaDataDefaultsTypeLb" runat="server">Type</asp:Label></td>
			<td><asp:DropDownList id="HNS_MetaDataDefaultsTypeDropDownList" runat="server" AutoPostBack="True">
					<asp:ListItem></asp:ListItem>
					<asp:ListItem>Text</asp:ListItem>
					<asp:ListItem>Number</asp:ListItem>
					<asp:ListItem>Date</asp:ListItem>
					<asp:ListItem>ReaderNames</asp:ListItem>
				</asp:DropDownList>
				<asp:CheckBox id="HNS_MetaDataDefaultsPublishValuesAsListCheckBox" runat="server" Text="Publish values as list"></asp:CheckBox></td></tr>
		<tr><td><asp:Label id="HNS_MetaDataDefaultsValueLabel" runat="server">Value</asp:Label></td>
			<td><asp:TextBox id="HNS_MetaDataDefaultsValueTB" runat="server" Columns="40"></asp:TextBox></td></tr>
	</table>
</asp:Panel>
<asp:Button id="HNS_MetaDataDefaultsOkBut" runat="server" Text="OK"></asp:Button>
<asp:Button id="HNS_MetaDataDefaultsCancelBut" runat="server" Text="Cancel"></asp:Button>
<asp:Label id="ErrorLabel" runat="server" ForeColor="Red"></asp:Label>
</form>
</body>
</html>
