<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="FieldMappingFileForm.aspx.cs" Inherits="HNFieldMappingAdmin.FieldMappingFileForm" %>
<html>
<head>
  <title>FieldMappingFileForm</title>
  <link rel="stylesheet" type="text/css" href="resources/HNConfiguration.css" />
  <script type="text/javascript" src="resources/Frames.js"></script>
</head>
<body class="Contents">
  <form id="Form1" runat="server">
    <asp:PlaceHolder id="contentsPlaceHolder" runat="server" />
  </form>
</body>
</html>
