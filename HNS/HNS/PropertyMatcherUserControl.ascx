<%@ Control Language="c#" AutoEventWireup="false" Codebehind="PropertyMatcherUserControl.cs" Inherits="HNS.Resources.PropertyMatcherUserControl" %>
<asp:Panel id="HNS_PropertyMatcherPl" runat="server" CssClass="matcher">
	<h3>Property matcher</h3>
	<table id="HNS_PropertyMatcherTable" runat="server">
		<tr>
			<td><asp:Label id="HNS_PropertyNameToMatchDD" runat="server">Built-in property</asp:Label></td>
			<td><asp:DropDownList id="HNS_BuiltProperties" runat="server" AutoPostBack="True">
					<asp:ListItem Value="">(none)</asp:ListItem>
					<asp:ListItem Value="PublicationSubject">Subject</asp:ListItem>
					<asp:ListItem Value="PublicationAuthor">Author</asp:ListItem>
					<asp:ListItem Value="PublicationKeywords">Keywords</asp:ListItem>
					<asp:ListItem Value="PublicationComments">Comments</asp:ListItem>
				</asp:DropDownList></td>
		</tr>
		<tr><td colspan="2"><asp:Label id="HNS_OR" runat="server">or</asp:Label></td></tr>
		<tr>
			<td><asp:Label id="HNS_PropertyNameToMatchLb" runat="server">Property name to match</asp:Label></td>
			<td><asp:TextBox id="HNS_PropertyNameTBox" runat="server" Columns="40"></asp:TextBox></td>
		</tr>
		<tr>
			<td><asp:Label id="HNS_SubtractionMatcherLb" runat="server">Subtraction matcher</asp:Label></td>
			<td><asp:TextBox id="HNS_SubtractionMatcherTB" runat="server" Columns="40"></asp:TextBox>
				<asp:RegularExpressionValidator id="RegularExpressionValidator1" runat="server" ControlToValidate="HNS_SubtractionMatcherTB"
					ValidationExpression='".*"' ErrorMessage="Put the subtraction matcher in quotes"></asp:RegularExpressionValidator></td>
		</tr>
	</table>
	<asp:Button id="HNS_PropertyMatcherAddButton" runat="server" Text="Add"></asp:Button>
	<asp:Button id="HNS_PropertyMatcherClearButton" runat="server" Text="Clear" CausesValidation="False"></asp:Button>
</asp:Panel>
