<%@ Page Language="c#" AutoEventWireup="false" Codebehind="HNS_MDFilteredValuesWebForm.cs" Inherits="HNS.WebForms.HNS_MDFilteredValuesWebForm" %>
<!DOCTYPE HTML PUBLIC "-//W3C//DTD HTML 4.0 Transitional//EN">
<html>
<head><title>HNS schema editor - Metadata filter</title></head>
<body>
<form id="Form1" method="post" runat="server">
<h2>Metadata filter</h2>
<asp:Panel id="HNS_MetaDataFilteringPanel" runat="server">
	<table id="HNS_MDFilteredValuesTable" runat="server">
		<tr><td><asp:Label id="HNS_MetaDataFilteringInputNameLabel" runat="server">Input name</asp:Label></td>
			<td><asp:TextBox id="HNS_MetaDataFilteringInputNameTB" runat="server" Columns="40"></asp:TextBox></td></tr>
		<tr><td><asp:Label id="HNS_MetaDataFilteringTypeLb" runat="server">Type</asp:Label></td>
			<td><asp:DropDownList id="HNS_MetaDataFilteringTypeDropDownList" runat="server" AutoPostBack="True">
					<asp:ListItem></asp:ListItem>
					<asp:ListItem>Text</asp:ListItem>
					<asp:ListItem>Number</asp:ListItem>
					<asp:ListItem>Date</asp:ListItem>
					<asp:ListItem>ReaderNames</asp:ListItem>
				</asp:DropDownList>
				<asp:CheckBox id="HNS_MetaDataFilteringPublishValuesAsListCheckBox" runat="server" Text="Publish values as list"></asp:CheckBox></td></tr>
		<tr><td><asp:Label id="HNS_MetaDataFilteringOutputNameLabel" runat="server">Output name</asp:Label></td>
			<td><asp:TextBox id="HNS_MetaDataFilteringOutputNameTB" runat="server" Columns="40"></asp:TextBox></td></tr>
	</table>
</asp:Panel>
<asp:Button id="HNS_MetaDataFilteringOkBut" runat="server" Text="OK"></asp:Button>
<asp:Button id="HNS_MetaDataFilteringCancelBut" runat="server" Text="Cancel"></asp:Button>
<asp:Label id="ErrorLabel" runat="server" ForeColor="Red"></asp:Label>
</form>
</body>
</html>
