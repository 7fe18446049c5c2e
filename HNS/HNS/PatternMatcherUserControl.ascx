<%@ Control Language="c#" AutoEventWireup="false" Codebehind="PatternMatcherUserControl.ascx.cs" Inherits="HNS.PatternMatcherUserControl" %>
<asp:Panel id="HNS_PatternMatcherPanel" runat="server" CssClass="matcher">
	<h3>Pattern matcher</h3>
	<asp:Label id="HNS_PatternNameLabel" runat="server">Pattern to match</asp:Label>
	<asp:TextBox id="HNS_PatternMatcherTextBox" runat="server" Columns="40"></asp:TextBox>
	<asp:RegularExpressionValidator id="RegularExpressionValidator1" runat="server" ControlToValidate="HNS_PatternMatcherTextBox"
		ValidationExpression='"[^"]*"' ErrorMessage="Put the pattern in quotes"></asp:RegularExpressionValidator><br>
	<asp:Label id="HNS_SubPatternLb" runat="server">Subtraction matcher</asp:Label>
	<asp:TextBox id="HNS_SubPatternTB" runat="server" Columns="40"></asp:TextBox><br>
	<asp:Button id="HNS_PatternMatcherAddButton" runat="server" Text="Add"></asp:Button>
	<asp:Button id="HNS_PatternMatcherClearButton" runat="server" Text="Clear" CausesValidation="False"></asp:Button>
	<asp:Label id="HNS_ErrorLabel" runat="server" ForeColor="Red"></asp:Label>
</asp:Panel>
