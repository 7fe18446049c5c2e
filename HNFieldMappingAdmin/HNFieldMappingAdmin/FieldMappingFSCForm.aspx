<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="FieldMappingFSCForm.aspx.cs" Inherits="HNFieldMappingAdmin.FieldMappingFSCForm" %>
<%@ Register TagPrefix="hn" TagName="SmartNav" Src="~/Controls/SmartNavControl.ascx" %>
<html>
<head>
  <title>FieldMappingFSCForm</title>
  <link rel="stylesheet" type="text/css" href="resources/HNConfiguration.css" />
  <script type="text/javascript" src="resources/Frames.js"></script>
</head>
<body class="Contents">
  <form id="Form1" runat="server">
    <hn:SmartNav id="snControl" runat="server" />
    <asp:PlaceHolder id="contentsPlaceHolder" runat="server" />
  </form>
</body>
</html>
