<%@ Control Language="c#" AutoEventWireup="false" Codebehind="SearchParametersUserControl.cs" Inherits="HNS.Resources.SearchParametersUserControl" %>
<asp:Panel id="HNS_SearchParametersPl" runat="server" CssClass="matcher">
	<h3>Search parameters</h3>
	<table id="HNS_SearchParametersTable" runat="server">
		<tr>
			<td><asp:Label id="HNS_SearchParametersTargetTopicTitleLb" runat="server">Target topic title</asp:Label></td>
			<td><asp:TextBox id="HNS_SearchParametersTargetTopicTitleTBox" runat="server" Columns="40"></asp:TextBox></td>
		</tr>
		<tr>
			<td><asp:Label id="HNS_SearchParametersPublicationTitleLb" runat="server">Publication title</asp:Label></td>
			<td><asp:TextBox id="HNS_SearchParametersPublicationTitleTB" runat="server" Columns="40"></asp:TextBox></td>
		</tr>
	</table>
	<asp:Button id="HNS_SearchParametersAddButton" runat="server" Text="OK"></asp:Button>
	<asp:Button id="HNS_SearchParametersClearButton" runat="server" Text="Clear" CausesValidation="False"></asp:Button>
</asp:Panel>
