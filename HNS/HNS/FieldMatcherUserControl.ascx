<%@ Control Language="c#" AutoEventWireup="false" Codebehind="FieldMatcherUserControl.ascx.cs" Inherits="HNS.Resources.FieldMatcherUserControl" %>
<asp:Panel id="HNS_FieldMatcherPl" runat="server" CssClass="matcher">
	<h3>Field matcher</h3>
	<asp:Label id="HNS_FieldNameToMatchLb" runat="server">Field name to match</asp:Label>
	<asp:TextBox id="HNS_FieldNameTBox" runat="server" Columns="40"></asp:TextBox><br>
	<asp:Label id="HNS_SubtractionMatcherLb" runat="server">Subtraction matcher</asp:Label>
	<asp:TextBox id="HNS_SubtractionMatcherTB" runat="server" Columns="40"></asp:TextBox>
	<asp:RegularExpressionValidator id="RegularExpressionValidator1" runat="server" ControlToValidate="HNS_SubtractionMatcherTB"
		ValidationExpression='".*"' ErrorMessage="Put the subtraction matcher in quotes"></asp:RegularExpressionValidator><br>
	<asp:Button id="HNS_FieldMatcherAddButton" runat="server" Text="Add"></asp:Button>
	<asp:Button id="HNS_FieldMatcherClearButton" runat="server" Text="Clear" CausesValidation="False"></asp:Button>
	<asp:Label id="HNS_ErrorLable" runat="server" ForeColor="Red"></asp:Label>
</asp:Panel>
