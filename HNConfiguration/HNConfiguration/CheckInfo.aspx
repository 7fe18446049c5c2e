<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="CheckInfo.aspx.cs" Inherits="HNConfiguration.CheckInfo" %>
<html>
<head>
  <title>Check</title>
  <link rel="stylesheet" type="text/css" href="resources/HNConfiguration.css" />
  <script type="text/javascript" src="resources/Frames.js"></script>
</head>
<body class="Contents">
  <form id="Form1" runat="server">
    <asp:Xml id="checkInfoXml" TransformSource="resources/CheckInfo.xsl" runat="server" />
    <asp:Button id="saveButton" Text="Save anyway" OnClick="saveButton_Click" runat="server" />
  </form>
</body>
</html>
