<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="Caption.aspx.cs" Inherits="HNFieldMappingAdmin.Caption" %>
<html>
<head>
  <title>Caption</title>
  <link rel="stylesheet" type="text/css" href="resources/HNConfiguration.css" />
  <script type="text/javascript" src="resources/Frames.js"></script>
</head>
<body class="Caption">
  <form id="Form1" runat="server">
    <input type="hidden" id="jsNodeId" runat="server" />
    <asp:PlaceHolder id="menuPlaceHolder" runat="server" />
    <nobr><asp:Label id="captionLabel" CssClass="Caption" runat="server" /><asp:PlaceHolder id="menuButtonPlaceHolder" runat="server" />
    <asp:CheckBox id="isEnabledCheckBox" Text="Enabled" runat="server" /></nobr>
  </form>
</body>
</html>
