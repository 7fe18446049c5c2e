<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="TransformersForm.aspx.cs" Inherits="HNConfiguration.PublishingServer.TransformersForm" %>
<%@ Register TagPrefix="hn" TagName="SmartNav" Src="~/Controls/SmartNavControl.ascx" %>
<html>
<head runat="server">
  <title>TransformersForm</title>
  <link rel="stylesheet" type="text/css" href="~/resources/HNConfiguration.css" runat="server" />
  <script type="text/javascript" src="../resources/Frames.js"></script>
</head>
<body class="Contents">
  <form id="Form1" runat="server">
    <hn:SmartNav id="snControl" runat="server" />
    <div id="publisherNameSelect" class="Select" style="display:none" runat="server"></div>
    <script type="text/javascript">selectList('publisherNameSelect');</script>
    <asp:PlaceHolder id="contentsPlaceHolder" runat="server" />
  </form>
</body>
</html>
