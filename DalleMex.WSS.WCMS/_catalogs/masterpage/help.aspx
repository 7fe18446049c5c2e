<%@ Page Language="C#" Inherits="DalleMex.WSS.WCMS.Pages.help, DalleMex.WSS.WCMS" MasterPageFile="~/_catalogs/masterpage/DalleMex.master" %>
<asp:Content ContentPlaceHolderID="PlaceHolderMain" runat="server">
<ul>
<li><a id="lStartPage" runat="server">Start page</a></li>
<li><a id="lPublications" runat="server">Publications</a></li>
<li><a id="lTitlePage" runat="server">By title</a></li>
<li><a id="lAuthorPage" runat="server">By author</a></li>
<li><a id="lCategoryPage" runat="server">By category</a></li>
<li><a id="lDatePage" runat="server">By date</a></li>
<li><a id="lChronologyPage" runat="server">Chronology</a></li>
<li><a id="lDocLib" runat="server">Document libraries</a></li>
<li><a id="lhnAdminPage" runat="server">Master index</a></li>
</ul>
</asp:Content>
