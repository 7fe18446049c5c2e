<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="BlankContent.aspx.cs" Inherits="HNFieldMappingAdmin.BlankContentForm" %>
<html>
<head>
  <title>BlankContentForm</title>
  <link rel="stylesheet" type="text/css" href="resources/HNConfiguration.css" />
  <script type="text/javascript" src="resources/Frames.js"></script>
</head>
<body class="Contents">
  <form id="Form1" runat="server">
    <asp:PlaceHolder id="contentsPlaceHolder" runat="server" />
  </form>
</body>
</html>
