<%@ Page Language="c#" AutoEventWireup="false" Codebehind="HNS_GlossaryTermsWebForm.aspx.cs" Inherits="HNS.WebForms.HNS_GlossaryTermsWebForm" %>
<%@ Register TagPrefix="uc1" TagName="StyleMatcherUserControl" Src="StyleMatcherUserControl.ascx" %>
<%@ Register TagPrefix="uc1" TagName="FormattingMatcherUserControl" Src="FormattingMatcherUserControl.ascx" %>
<%@ Register TagPrefix="uc1" TagName="PatternMatcherUserControl" Src="PatternMatcherUserControl.ascx" %>
<%@ Register TagPrefix="uc1" TagName="SearchConfigurationUserControl" Src="SearchConfigurationUserControl.ascx" %>
<!DOCTYPE HTML PUBLIC "-//W3C//DTD HTML 4.0 Transitional//EN">
<html>
<head><title>HNS schema editor - Glossary term</title></head>
<body>
<form id="Form1" method="post" runat="server">
<h2>Glossary term</h2>
<asp:Label id="HNS_GlossaryTermLb" runat="server">A term whose occurrences link to its definition.</asp:Label>
<asp:Panel id="HNS_GlossaryTermPanel" runat="server">
	<asp:Label id="HNS_GlossaryTermsTermLabel" runat="server">Term</asp:Label>
	<asp:TextBox id="HNS_GlossaryTermTB" runat="server" Columns="40"></asp:TextBox><br>
	<asp:CheckBox id="HNS_GlossaryDefinitionType" runat="server" Text="Static definition" AutoPostBack="True"></asp:CheckBox><br>
	<textarea id="HNS_GlossaryDefintionText" runat="server" rows="4" cols="60" disabled="disabled"></textarea>
</asp:Panel>
<asp:Panel id="HNS_IdentiyingMatcherPanel" runat="server">
	<asp:Label id="HNS_GlossaryTermMatcherLabel" runat="server">Identifying matcher</asp:Label>
	<asp:TextBox id="HNS_GlossaryTermIdentifyingMatcherTB" runat="server" Columns="60"></asp:TextBox><br>
	<asp:Button id="HNS_GlossaryTermAddStyleBut" runat="server" Text="Add style" CausesValidation="False"></asp:Button>
	<asp:Button id="HNS_GlossaryTermAddFormatBut" runat="server" Text="Add format" CausesValidation="False"></asp:Button>
	<asp:Button id="HNS_GlossaryTermAddPatternBut" runat="server" Text="Add pattern" CausesValidation="False"></asp:Button>
	<asp:Button id="HNS_GlossaryTermModifyBut" runat="server" Text="Modify" CausesValidation="False"></asp:Button>
	<asp:Button id="HNS_GlossaryTermRemoveBut" runat="server" Text="Remove" CausesValidation="False"></asp:Button>
</asp:Panel>
<asp:Panel id="HNS_GlossaryLinkSettingsPanel1" runat="server">
	<asp:Label id="HNS_GlossaryTitleSubtractorsLabel" runat="server">Title subtractors</asp:Label>
	<asp:TextBox id="HNS_GlossaryTitleSubtractorsTB" runat="server" Columns="40"></asp:TextBox><br>
	<asp:Label id="HNS_GlossaryPublicationTitleLabel" runat="server">Publication title</asp:Label>
	<asp:TextBox id="HNS_GlossaryPublicationTitleTB" runat="server" Columns="40"></asp:TextBox>
	<asp:Button id="HNS_GlossaryConfigurationButton" runat="server" Text="Search configuration" CausesValidation="False"></asp:Button>
</asp:Panel>
<asp:Panel id="HNS_GlossaryLinkSettingsPanel2" runat="server">
	<asp:Label id="HNS_FrameLabel" runat="server">Frame</asp:Label>
	<asp:TextBox id="HNS_FrameTB" runat="server" Columns="20"></asp:TextBox>
	<asp:Label id="DummyLabel" runat="server"></asp:Label>
</asp:Panel>
	<uc1:StyleMatcherUserControl id="StyleMatcherUserControl1" runat="server"></uc1:StyleMatcherUserControl>
	<uc1:FormattingMatcherUserControl id="FormattingMatcherUserControl1" runat="server"></uc1:FormattingMatcherUserControl>
	<uc1:PatternMatcherUserControl id="PatternMatcherUserControl1" runat="server"></uc1:PatternMatcherUserControl>
	<uc1:SearchConfigurationUserControl id="SearchConfigurationUserControl1" runat="server"></uc1:SearchConfigurationUserControl>
<asp:Button id="HNS_GlossaryTermOkBut" runat="server" Text="OK" CausesValidation="False"></asp:Button>
<asp:Button id="HNS_GlossaryTermCancelBut" runat="server" Text="Cancel" CausesValidation="False"></asp:Button>
<asp:Label id="ErrorLabel" runat="server" ForeColor="Red"></asp:Label>
</form>
</body>
</html>
