<%@ Page Language="c#" AutoEventWireup="false" Codebehind="HNS_MDMappingsWebForm.aspx.cs" Inherits="HNS.WebForms.HNS_MDMappingsWebForm" %>
<%@ Register TagPrefix="uc1" TagName="StyleMatcherUserControl" Src="StyleMatcherUserControl.ascx" %>
<%@ Register TagPrefix="uc1" TagName="FormattingMatcherUserControl" Src="FormattingMatcherUserControl.ascx" %>
<%@ Register TagPrefix="uc1" TagName="PatternMatcherUserControl" Src="PatternMatcherUserControl.ascx" %>
<%@ Register TagPrefix="uc1" TagName="FieldMatcherUserControl" Src="FieldMatcherUserControl.ascx" %>
<%@ Register TagPrefix="uc1" TagName="PropertyMatcherUserControl" Src="PropertyMatcherUserControl.ascx" %>
<!DOCTYPE HTML PUBLIC "-//W3C//DTD HTML 4.0 Transitional//EN">
<html>
<head><title>HNS schema editor - Metadata mapping</title></head>
<body>
<form id="Form1" method="post" runat="server">
<h2>Metadata mapping</h2>
<asp:Label id="HNS_MDMappingLb" runat="server">A field whose value is taken from the document by its matchers.</asp:Label>
<asp:Panel id="HNS_MetadataMappingP1" runat="server">
	<table>
		<tr><td><asp:Label id="Label1" runat="server">Name</asp:Label></td>
			<td><asp:TextBox id="HNS_MetadataMappingNameTB" runat="server" Columns="40"></asp:TextBox></td></tr>
		<tr><td><asp:Label id="HNS_MetadataMappingTypeLb" runat="server">Type</asp:Label></td>
			<td><asp:DropDownList id="HNS_MetadataMappingTypeDropDownList" runat="server" AutoPostBack="True">
					<asp:ListItem></asp:ListItem>
					<asp:ListItem>Text</asp:ListItem>
					<asp:ListItem>Number</asp:ListItem>
					<asp:ListItem>Date</asp:ListItem>
					<asp:ListItem>ReaderNames</asp:ListItem>
				</asp:DropDownList></td></tr>
	</table>
	<asp:CheckBox id="HNS_MetadataMappingCollectMultipleValuesCheckBox" runat="server" Text="Collect multiple values"></asp:CheckBox>
	<asp:CheckBox id="HNS_MetadataMappingPublishValuesAsListCheckBox" runat="server" Text="Publish values as list"></asp:CheckBox>
</asp:Panel>
<asp:Panel id="HNS_BreakLevelPanel" runat="server">
	<asp:Label id="HNS_MetadataMappingMatchersForThisFieldLb" runat="server">Matchers for this field</asp:Label><br>
	<asp:ListBox id="HNS_MetadataMappingsListbox" runat="server" Rows="5" Width="500px"></asp:ListBox><br>
	<asp:Label id="HNS_AddMatcherLb" runat="server">Add</asp:Label>
	<asp:Button id="HNS_MetadataMappingsAddStyleBut" runat="server" Text="Style" CausesValidation="False"></asp:Button>
	<asp:Button id="HNS_MetadataMappingsAddFormatBut" runat="server" Text="Format" CausesValidation="False"></asp:Button>
	<asp:Button id="HNS_MetadataMappingsAddPatternBut" runat="server" Text="Pattern" CausesValidation="False"></asp:Button>
	<asp:Button id="HNS_MetadataMappingaAddFieldMatcherBut" runat="server" Text="Field" CausesValidation="False"></asp:Button>
	<asp:Button id="HNS_MetadataMappingsAddPropertyMatcherBut" runat="server" Text="Property" CausesValidation="False"></asp:Button>
	<asp:Button id="HNS_MetadataMappingsModifyBut" runat="server" Text="Modify" CausesValidation="False"></asp:Button>
	<asp:Button id="HNS_MetadataMappingsRemoveBut" runat="server" Text="Remove" CausesValidation="False"></asp:Button>
</asp:Panel>
<asp:Panel id="HNS_MetadataMappingsPl2" runat="server">
	<asp:CheckBox id="HNS_MetadataMappingsInheritValuewhenNotMappedCheckBox" runat="server" Text="Inherit value when not mapped"></asp:CheckBox><br>
	<asp:CheckBox id="HNS_MetadataMappingsDataisinNestNonEmptyParagraphCheckBox" runat="server" Text="Data is in the next non-empty paragraph"></asp:CheckBox><br>
	<asp:CheckBox id="HNS_MetadataMappingsPublishConstantValueCheckBox" runat="server" Text="Publish constant value"></asp:CheckBox>
	<asp:TextBox id="HNS_MetadataMappingsPublishConstantValueTB" runat="server" Columns="40"></asp:TextBox>
</asp:Panel>
	<uc1:StyleMatcherUserControl id="StyleMatcherUserControl1" runat="server"></uc1:StyleMatcherUserControl>
	<uc1:FormattingMatcherUserControl id="FormattingMatcherUserControl1" runat="server"></uc1:FormattingMatcherUserControl>
	<uc1:PatternMatcherUserControl id="PatternMatcherUserControl1" runat="server"></uc1:PatternMatcherUserControl>
	<uc1:FieldMatcherUserControl id="FieldMatcherUserControl1" runat="server"></uc1:FieldMatcherUserControl>
	<uc1:PropertyMatcherUserControl id="PropertyMatcherUserControl1" runat="server"></uc1:PropertyMatcherUserControl>
<asp:Button id="HNS_MetadataMappingOkBut" runat="server" Text="OK" CausesValidation="False"></asp:Button>
<asp:Button id="HNS_MetadataMappingCancelBut" runat="server" Text="Cancel" CausesValidation="False"></asp:Button>
<asp:Label id="ErrorLabel" runat="server" ForeColor="Red"></asp:Label>
</form>
</body>
</html>
