<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="FieldMappingFileSelectForm.aspx.cs" Inherits="HNFieldMappingAdmin.FieldMappingFileSelectForm" %>
<html>
<head>
  <title>FieldMappingFileSelectForm</title>
  <link rel="stylesheet" type="text/css" href="resources/HNConfiguration.css" />
  <script type="text/javascript" src="resources/Frames.js"></script>
</head>
<body class="Contents">
  <form id="Form1" runat="server">
    <div class="Label">Select a field mapping file</div>
    <asp:RadioButtonList id="radioButtonList" AutoPostBack="true" OnSelectedIndexChanged="radioButtonList_SelectedIndexChanged" runat="server" />
    <asp:Label id="errorLabel" Visible="false" runat="server" />
  </form>
</body>
</html>
