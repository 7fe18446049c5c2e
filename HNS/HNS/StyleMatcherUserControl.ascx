<%@ Control Language="c#" AutoEventWireup="false" Codebehind="StyleMatcherUserControl.cs" Inherits="HNS.StyleMatcherUserControl" %>
<asp:Panel id="HNS_StyleMatcherPl" runat="server" CssClass="matcher">
	<h3>Style matcher</h3>
	<asp:Label id="HNS_StyleNameToMatchLb" runat="server">Style name to match</asp:Label>
	<asp:TextBox id="HNS_StyleNameTBox" runat="server" Columns="40"></asp:TextBox><br>
	<asp:Label id="HNS_SubtractionMatcherLb" runat="server">Subtraction matcher</asp:Label>
	<asp:TextBox id="HNS_SubtractionMatcherTB" runat="server" Columns="40"></asp:TextBox>
	<asp:RegularExpressionValidator id="RegularExpressionValidator1" runat="server" ControlToValidate="HNS_SubtractionMatcherTB"
		ValidationExpression='".*"' ErrorMessage="Put the subtraction matcher in quotes"></asp:RegularExpressionValidator><br>
	<asp:Button id="HNS_StyleMatcherAddButton" runat="server" Text="Add"></asp:Button>
	<asp:Button id="HNS_StyleMatcherClearButton" runat="server" Text="Clear" CausesValidation="False"></asp:Button>
</asp:Panel>
