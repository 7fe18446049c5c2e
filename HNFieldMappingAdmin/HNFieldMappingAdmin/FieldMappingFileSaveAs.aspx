<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="FieldMappingFileSaveAs.aspx.cs" Inherits="HNFieldMappingAdmin.FieldMappingFileSaveAsForm" %>
<html>
<head>
  <title>FieldMappingFileSaveAsForm</title>
  <link rel="stylesheet" type="text/css" href="resources/HNConfiguration.css" />
  <script type="text/javascript" src="resources/Frames.js"></script>
</head>
<body class="Contents">
  <form id="Form1" runat="server">
    <div class="Label">Save the field mapping file as</div>
    <input type="text" id="saveAsFileName" runat="server" />
    <div><input type="checkbox" id="saveAsFAHidden" runat="server" /> Hidden
      <input type="checkbox" id="saveAsFAReadOnly" runat="server" /> Read-only</div>
    <input type="button" value="Save" onclick="saveAs()" />
  </form>
</body>
</html>
