<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="Navigation.aspx.cs" Inherits="HNConfiguration.Navigation" %>
<%@ Register TagPrefix="hn" TagName="SmartNav" Src="~/Controls/SmartNavControl.ascx" %>
<html>
<head>
  <title>Navigation</title>
  <link rel="stylesheet" type="text/css" href="resources/HNConfiguration.css" />
  <script type="text/javascript" src="resources/Frames.js"></script>
  <script type="text/javascript">
    // The Remove entry of the node menu asks first, then posts the menu's click.
    function navRemoveItem() {
      if (confirm('Remove this element?')) __doPostBack('sMenu', mSourceId + '::Remove');
    }
  </script>
</head>
<body class="Navigation">
  <form id="Form1" runat="server">
    <hn:SmartNav id="snControl" runat="server" />
    <asp:PlaceHolder id="contentsPlaceHolder" runat="server" />
  </form>
</body>
</html>
