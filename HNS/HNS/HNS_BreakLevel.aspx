<%@ Page Language="c#" AutoEventWireup="false" Codebehind="HNS_BreakLevel.aspx.cs" Inherits="HNS.HNS_BreakLevel" %>
<%@ Register TagPrefix="uc1" TagName="StyleMatcherUserControl" Src="StyleMatcherUserControl.ascx" %>
<%@ Register TagPrefix="uc1" TagName="FormattingMatcherUserControl" Src="FormattingMatcherUserControl.ascx" %>
<%@ Register TagPrefix="uc1" TagName="PatternMatcherUserControl" Src="PatternMatcherUserControl.ascx" %>
<!DOCTYPE HTML PUBLIC "-//W3C//DTD HTML 4.0 Transitional//EN">
<html>
<head><title>HNS schema editor - Break level</title></head>
<body>
<form id="Form1" method="post" runat="server">
<h2>Break level</h2>
<asp:Panel id="HNS_BreakLevelPanel" runat="server">
	<asp:Label id="HNS_MatchersOnThisLevelLb" runat="server">Matchers on this level</asp:Label><br>
	<asp:ListBox id="HNS_AddLevelLbox" runat="server" Rows="6" Width="500px"></asp:ListBox><br>
	<asp:Button id="HNS_BreakLevelAddStyleBut" runat="server" Text="Add style" CausesValidation="False"></asp:Button>
	<asp:Button id="HNS_BreakLevelAddFormatBut" runat="server" Text="Add format" CausesValidation="False"></asp:Button>
	<asp:Button id="HNS_BreakLevelAddPatternBut" runat="server" Text="Add pattern" CausesValidation="False"></asp:Button>
	<asp:Button id="HNS_BreakLevelModifyBut" runat="server" Text="Modify" CausesValidation="False"></asp:Button>
	<asp:Button id="HNS_BreakLevelRemoveBut" runat="server" Text="Remove" CausesValidation="False"></asp:Button>
</asp:Panel>
<asp:Panel id="Panel1" runat="server">
	<uc1:StyleMatcherUserControl id="StyleMatcherUserControl1" runat="server"></uc1:StyleMatcherUserControl>
	<uc1:FormattingMatcherUserControl id="FormattingMatcherUserControl1" runat="server"></uc1:FormattingMatcherUserControl>
	<uc1:PatternMatcherUserControl id="PatternMatcherUserControl1" runat="server"></uc1:PatternMatcherUserControl>
</asp:Panel>
<asp:Button id="HNS_BreakLevelOkBut" runat="server" Text="OK" CausesValidation="False"></asp:Button>
<asp:Button id="HNS_BreakLevelCancelBut" runat="server" Text="Cancel" CausesValidation="False"></asp:Button>
</form>
</body>
</html>
