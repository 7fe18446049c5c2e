<%@ Control Language="c#" AutoEventWireup="false" Codebehind="WebUserControl1.ascx.cs" Inherits="HNS.Resources.WebUserControl1" %>
<div class="navigation">
	<b>Publication</b><br>
	<asp:LinkButton id="HNS_SchemaInformationLinkbutton" runat="server" CausesValidation="False">Schema information</asp:LinkButton><br>
	<b>Structural manipulation</b><br>
	<asp:LinkButton id="HNS_PublicationHeaderLinkButton" runat="server" CausesValidation="False">Publication header</asp:LinkButton><br>
	<asp:LinkButton id="TableOFContentsLinkButton" runat="server" CausesValidation="False">Table of contents</asp:LinkButton><br>
	<b>Topic manipulation</b><br>
	<asp:LinkButton id="HNS_ImageManagementLinkButton" runat="server" CausesValidation="False">Image management</asp:LinkButton><br>
	<asp:LinkButton id="HNS_GlossaryDefinitionsLinkButton" runat="server" CausesValidation="False">Glossary definitions</asp:LinkButton><br>
	<asp:LinkButton id="HNS_ContentClassificationsLinkButton" runat="server" CausesValidation="False">Content classifications</asp:LinkButton><br>
	<asp:LinkButton id="HNS_HyperlinkDetectionLinkButton" runat="server" CausesValidation="False">Hyperlink detection</asp:LinkButton><br>
	<b>Metadata management</b><br>
	<asp:LinkButton id="HNS_DefaultValuesLinkButton" runat="server" CausesValidation="False">Default values</asp:LinkButton><br>
	<asp:LinkButton id="HNS_FilteredValuesLinkButton" runat="server" CausesValidation="False">Filtered values</asp:LinkButton><br>
	<asp:LinkButton id="HNS_MappedValuesLinkButton" runat="server" CausesValidation="False">Mapped values</asp:LinkButton><br>
	<b>Publication manipulation</b><br>
	<asp:LinkButton id="HNS_PDFCreationLinkButton" runat="server" CausesValidation="False">PDF creation</asp:LinkButton><br>
	<asp:LinkButton id="HNS_XSLTLinkButton" runat="server" CausesValidation="False">XSLT</asp:LinkButton>
</div>
