<%@ Control Language="c#" AutoEventWireup="false" Codebehind="SearchConfigurationUserControl.cs" Inherits="HNS.Resources.SearchConfigurationUserControl" %>
<asp:Panel id="HNS_SearchConfigurationPl" runat="server" CssClass="matcher">
	<h3>Search configuration</h3>
	<table id="HNS_SearchConfigurationTable" runat="server">
		<tr>
			<td><asp:Label id="HNS_SearchConfigurationDBToSearchLb" runat="server">Database to search</asp:Label></td>
			<td><asp:TextBox id="HNS_SearchConfigurationDBToSearchTBox" runat="server" Columns="40"></asp:TextBox></td>
		</tr>
		<tr>
			<td><asp:Label id="HNS_SearchConfigurationLinkResolutionAspxLb" runat="server">Link resolution page</asp:Label></td>
			<td><asp:TextBox id="HNS_SearchConfigurationLinkResolutionAspxTB" runat="server" Columns="40"></asp:TextBox></td>
		</tr>
		<tr>
			<td><asp:Label id="HNS_SearchConfigurationAdditionalParametersLb" runat="server">Additional parameters</asp:Label></td>
			<td><asp:TextBox id="HNS_SearchConfigurationAdditionalParametersTb" runat="server" Columns="40"></asp:TextBox></td>
		</tr>
	</table>
	<asp:Button id="HNS_SearchConfigurationAddButton" runat="server" Text="OK"></asp:Button>
	<asp:Button id="HNS_SearchConfigurationClearButton" runat="server" Text="Clear" CausesValidation="False"></asp:Button>
</asp:Panel>
