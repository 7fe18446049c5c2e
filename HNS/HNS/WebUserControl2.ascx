<%@ Control Language="c#" AutoEventWireup="false" Codebehind="WebUserControl2.ascx.cs" Inherits="HNS.Resources.WebUserControl2" %>
<div class="store">
	<asp:Label id="HNS_OpenLabel" runat="server">Open</asp:Label>
	<asp:DropDownList id="HNS_MainDropDownList" runat="server" AutoPostBack="True"></asp:DropDownList>
	<asp:Label id="HNS_NameLabel" runat="server">Name</asp:Label>
	<asp:TextBox id="HNS_FileNameTextBox" runat="server" Columns="30"></asp:TextBox>
	<asp:Button id="HNS_InsertButton" runat="server" Text="Insert" CausesValidation="False"></asp:Button>
	<asp:Button id="HNS_UpdateButton" runat="server" Text="Update" CausesValidation="False"></asp:Button>
	<asp:Button id="HNS_DeleteButton" runat="server" Text="Delete" CausesValidation="False"></asp:Button>
	<asp:Label id="HNS_ErrorLabel" runat="server" ForeColor="Red"></asp:Label>
</div>
