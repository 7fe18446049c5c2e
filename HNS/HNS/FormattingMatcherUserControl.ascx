<%@ Control Language="c#" AutoEventWireup="false" Codebehind="FormattingMatcherUserControl.ascx.cs" Inherits="HNS.FormattingMatcherUserControl" %>
<asp:Panel id="HNS_FontPanel" runat="server" CssClass="matcher">
	<h3>Format matcher</h3>
	<asp:Panel id="HNS_FontNamesPanel" runat="server">
		<asp:CheckBox id="HNS_FormattingMatcherFontCheckBox" runat="server" Text="Font" AutoPostBack="True"></asp:CheckBox>
		<asp:TextBox id="HNS_FormattingMatcherFontTextBox" runat="server" Columns="30"></asp:TextBox><br>
		<asp:ListBox id="HNS_FormattingMatcherFontListBox" runat="server" Rows="4" AutoPostBack="True">
			<asp:ListItem>Arial</asp:ListItem>
			<asp:ListItem>Courier New</asp:ListItem>
			<asp:ListItem>Tahoma</asp:ListItem>
			<asp:ListItem>Times New Roman</asp:ListItem>
			<asp:ListItem>Verdana</asp:ListItem>
		</asp:ListBox>
	</asp:Panel>
	<asp:Panel id="Panel2" runat="server">
		<asp:CheckBox id="HNS_FormattingMatcherFontSizeCheckBox" runat="server" Text="Size" AutoPostBack="True"></asp:CheckBox>
		<asp:DropDownList id="HNS_FormattingMatcherFontSizeDropDownList" runat="server" AutoPostBack="True">
			<asp:ListItem></asp:ListItem>
			<asp:ListItem>8</asp:ListItem>
			<asp:ListItem>9</asp:ListItem>
			<asp:ListItem>10</asp:ListItem>
			<asp:ListItem>11</asp:ListItem>
			<asp:ListItem>12</asp:ListItem>
			<asp:ListItem>14</asp:ListItem>
			<asp:ListItem>16</asp:ListItem>
			<asp:ListItem>18</asp:ListItem>
			<asp:ListItem>20</asp:ListItem>
			<asp:ListItem>24</asp:ListItem>
		</asp:DropDownList>
		<asp:CheckBox id="HNS_FormattingMatcherAlignmentCheckBox" runat="server" Text="Alignment" AutoPostBack="True"></asp:CheckBox>
		<asp:DropDownList id="HNS_FormattingMatcherAlignmentDropDownList" runat="server" AutoPostBack="True">
			<asp:ListItem></asp:ListItem>
			<asp:ListItem>Left</asp:ListItem>
			<asp:ListItem>Center</asp:ListItem>
			<asp:ListItem>Right</asp:ListItem>
			<asp:ListItem>Justify</asp:ListItem>
		</asp:DropDownList><br>
		<asp:CheckBox id="HNS_FormattingMatcherIndentationCheckBox" runat="server" Text="Indentation" AutoPostBack="True"></asp:CheckBox>
		<asp:TextBox id="HNS_FormattingMatcherIndentationTextBox" runat="server" Columns="6"></asp:TextBox>
		<asp:RegularExpressionValidator id="RegularExpressionValidator1" runat="server" ControlToValidate="HNS_FormattingMatcherIndentationTextBox"
			ValidationExpression="-?\d+(\.\d+)?" ErrorMessage="Enter a number"></asp:RegularExpressionValidator>
	</asp:Panel>
	<asp:Panel id="Panel4" runat="server">
		<asp:CheckBox id="HNS_FormattingMatcherNormalCheckBox" runat="server" Text="Normal" AutoPostBack="True"></asp:CheckBox>
		<asp:CheckBox id="HNS_FormattingMatcherEffectsCheckBox" runat="server" Text="Effects:" AutoPostBack="True"></asp:CheckBox>
		<asp:CheckBox id="HNS_FormattingMatcherBoldCheckBox" runat="server" Text="Bold" AutoPostBack="True"></asp:CheckBox>
		<asp:CheckBox id="HNS_FormattingMatcherItalicCheckBox" runat="server" Text="Italic" AutoPostBack="True"></asp:CheckBox>
		<asp:CheckBox id="HNS_FormattingMatcherUnderlineCheckBox" runat="server" Text="Underline" AutoPostBack="True"></asp:CheckBox><br>
		<asp:Label id="HNS_FormattingMatcherSubMatcherLb" runat="server">Subtraction matcher</asp:Label>
		<asp:TextBox id="HNS_FormattingMatcherSubMatcherTB" runat="server" Columns="40"></asp:TextBox>
		<asp:RegularExpressionValidator id="Validator2" runat="server" ControlToValidate="HNS_FormattingMatcherSubMatcherTB"
			ValidationExpression='".*"' ErrorMessage="Put the subtraction matcher in quotes"></asp:RegularExpressionValidator>
	</asp:Panel>
	<asp:Button id="HNS_FormattingMatcherAddButton" runat="server" Text="Add"></asp:Button>
	<asp:Button id="HNS_FormattingMatcherClearButton" runat="server" Text="Clear" CausesValidation="False"></asp:Button>
	<asp:Label id="HNS_ErrorLable" runat="server" ForeColor="Red"></asp:Label>
	<asp:Label id="HNS_ErrorHNS_ErrorLable" runat="server" ForeColor="Red"></asp:Label>
</asp:Panel>
