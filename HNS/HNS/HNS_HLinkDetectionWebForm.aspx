<%@ Page Language="c#" AutoEventWireup="false" Codebehind="HNS_HLinkDetectionWebForm.aspx.cs" Inherits="HNS.WebForms.HNS_HLinkDetectionWebForm" %>
<%@ Register TagPrefix="uc1" TagName="StyleMatcherUserControl" Src="StyleMatcherUserControl.ascx" %>
<%@ Register TagPrefix="uc1" TagName="FormattingMatcherUserControl" Src="FormattingMatcherUserControl.ascx" %>
<%@ Register TagPrefix="uc1" TagName="PatternMatcherUserControl" Src="PatternMatcherUserControl.ascx" %>
<%@ Register TagPrefix="uc1" TagName="SearchConfigurationUserControl" Src="SearchConfigurationUserControl.ascx" %>
<%@ Register TagPrefix="uc1" TagName="SearchParametersUserControl" Src="SearchParametersUserControl.ascx" %>
<!DOCTYPE HTML PUBLIC "-//W3C//DTD HTML 4.0 Transitional//EN">
<html>
<head><title>HNS schema editor - Hyperlink detection rule</title></head>
<body>
<form id="Form1" method="post" runat="server">
<h2>Hyperlink detection rule</h2>
<asp:Label id="HNS_HlinkDetectionLb" runat="server">Text that this rule turns into a link to another topic.</asp:Label>
<asp:Panel id="HNS_HLinkDetectionPanel" runat="server">
	<asp:Label id="HNS_HyperlinkDetectionLabel" runat="server">Name</asp:Label>
	<asp:TextBox id="HNS_HyperlinkDetectionNameTB" runat="server" Columns="40"></asp:TextBox>
</asp:Panel>
<asp:Panel id="HNS_HyperlinkDetectionPanel" runat="server">
	<asp:Label id="HNS_HyperlinkDetectionMatcherLabel" runat="server">Identifying matcher</asp:Label>
	<asp:TextBox id="HNS_HyperlinkDetectionIdentifyingMatcherTB" runat="server" Columns="60"></asp:TextBox><br>
	<asp:Button id="HNS_HyperlinkDetectionAddStyleBut" runat="server" Text="Add style" CausesValidation="False"></asp:Button>
	<asp:Button id="HNS_HyperlinkDetectionAddFormatBut" runat="server" Text="Add format" CausesValidation="False"></asp:Button>
	<asp:Button id="HNS_HyperlinkDetectionAddPatternBut" runat="server" Text="Add pattern" CausesValidation="False"></asp:Button>
	<asp:Button id="HNS_HyperlinkDetectionModifyBut" runat="server" Text="Modify" CausesValidation="False"></asp:Button>
	<asp:Button id="HNS_HyperlinkDetectionRemoveBut" runat="server" Text="Remove" CausesValidation="False"></asp:Button>
</asp:Panel>
<p id="P1" runat="server">
<asp:Panel id="HNS_SubtractionMatcherDetectionPanel" runat="server">
	<table id="HNS_HLinkDetectionTable" runat="server">
		<tr><td><asp:Label id="HNS_SubtractionMatchersProducingTargetTopicTitleLabel" runat="server">Subtraction matchers producing the target topic title</asp:Label></td>
			<td><asp:TextBox id="HNS_SubtractionMatchersProducingTargetTopicTitleTB" runat="server" Columns="40"></asp:TextBox></td></tr>
		<tr><td><asp:Label id="HNS_SubtractionMatchersProducingPublicationTitleLabel" runat="server">Subtraction matchers producing the publication title</asp:Label></td>
			<td><asp:TextBox id="HNS_SubtractionMatchersProducingPublicationTitleTB" runat="server" Columns="40"></asp:TextBox></td></tr>
	</table>
</asp:Panel>
</p>
<asp:Panel id="HNS_CrossreferenceTargetSearchingPanel" runat="server">
	<asp:Label id="HNS_CrossreferenceTargetSearchingLabel" runat="server">Cross-reference target searching</asp:Label><br>
	<asp:Label id="HNS_SearchForTargetInLabel" runat="server">Search for the target in</asp:Label>
	<asp:DropDownList id="HNS_SearchForTargetInDropDownList" runat="server" AutoPostBack="True">
		<asp:ListItem>The Same Publication</asp:ListItem>
		<asp:ListItem>All Other Publications</asp:ListItem>
	</asp:DropDownList>
	<asp:Button id="HNS_SearchConfigurationButton" runat="server" Text="Search configuration" CausesValidation="False"></asp:Button>
	<asp:Button id="HNS_SearchParametersButton" runat="server" Text="Search parameters" CausesValidation="False"></asp:Button>
</asp:Panel>
<asp:Panel id="HNS_FramePanel" runat="server">
	<asp:Label id="HNS_FrameLabel" runat="server">Frame</asp:Label>
	<asp:TextBox id="HNS_FrameTB" runat="server" Columns="20"></asp:TextBox>
</asp:Panel>
	<uc1:StyleMatcherUserControl id="StyleMatcherUserControl1" runat="server"></uc1:StyleMatcherUserControl>
	<uc1:FormattingMatcherUserControl id="FormattingMatcherUserControl1" runat="server"></uc1:FormattingMatcherUserControl>
	<uc1:PatternMatcherUserControl id="PatternMatcherUserControl1" runat="server"></uc1:PatternMatcherUserControl>
	<uc1:SearchConfigurationUserControl id="SearchConfigurationUserControl1" runat="server"></uc1:SearchConfigurationUserControl>
	<uc1:SearchParametersUserControl id="SearchParametersUserControl1" runat="server"></uc1:SearchParametersUserControl>
<asp:Button id="HNS_HyperlinkDetectionOkBut" runat="server" Text="OK" CausesValidation="False"></asp:Button>
<asp:Button id="HNS_HyperlinkDetectionCancelBut" runat="server" Text="Cancel" CausesValidation="False"></asp:Button>
<asp:Label id="ErrorLabel" runat="server" ForeColor="Red"></asp:Label>
</form>
</body>
</html>
