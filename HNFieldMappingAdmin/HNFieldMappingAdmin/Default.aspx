<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="_Default.aspx.cs" Inherits="HNFieldMappingAdmin._Default" %>
<html>
<head>
  <title>_Default</title>
  <link rel="stylesheet" type="text/css" href="resources/HNConfiguration.css" />
  <script type="text/javascript" src="resources/Frames.js"></script>
</head>
<body class="Contents">
  <form id="Form1" runat="server">
  </form>
</body>
</html>
