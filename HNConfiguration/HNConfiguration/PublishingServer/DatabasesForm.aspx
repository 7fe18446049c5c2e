<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="DatabasesForm.aspx.cs" Inherits="HNConfiguration.PublishingServer.DatabasesForm" %>
<%@ Register TagPrefix="hn" TagName="SmartNav" Src="~/Controls/SmartNavControl.ascx" %>
<html>
<head runat="server">
  <title>DatabasesForm</title>
  <link rel="stylesheet" type="text/css" href="~/resources/HNConfiguration.css" runat="server" />
  <script type="text/javascript" src="../resources/Frames.js"></script>
</head>
<body class="Contents">
  <form id="Form1" runat="server">
    <hn:SmartNav id="snControl" runat="server" />
    <input type="hidden" id="caParentId" runat="server" />
    <input type="hidden" id="caOldName" runat="server" />
    <input type="hidden" id="caNewName" runat="server" />
    <input type="hidden" id="caDisabledNames" runat="server" />
    <div id="dbTypeSelect" class="Select" style="display:none" runat="server"></div>
    <script type="text/javascript">selectList('dbTypeSelect');</script>
    <asp:PlaceHolder id="contentsPlaceHolder" runat="server" />
  </form>
</body>
</html>
