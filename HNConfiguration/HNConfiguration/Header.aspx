<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="Header.aspx.cs" Inherits="HNConfiguration.Header" %>
<html>
<head>
  <title>Header</title>
  <link rel="stylesheet" type="text/css" href="resources/HNConfiguration.css" />
  <script type="text/javascript">
    // Called by the other frames when the configuration changes; the save button shows the state.
    function configurationChanged(isModified) {
      document.getElementById('configurationIsModified').value = isModified ? 'true' : 'false';
      document.getElementById('saveImageButton').className = isModified ? 'Modified' : '';
    }
    function reloadFrame(f) { f.location.href = f.location.href; }
    // Runs the step the server names in jsAction after a button's postback.
    function runAction() {
      switch (document.getElementById('jsAction').value) {
        case 'reloadContents': reloadFrame(top.navigation); reloadFrame(top.contentsCaption); reloadFrame(top.contents); break;
        case 'reload': top.location.href = 'Frames.htm'; break;
        case 'preSaveWithError': top.contents.location.href = 'CheckInfo.aspx'; break;
        case 'preSave':
          if (confirm('Save the configuration?')) { rsCall('RemoteSave'); configurationChanged(false); }
          break;
      }
      document.getElementById('jsAction').value = '';
    }
  </script>
</head>
<body class="Header" onload="runAction()">
  <form id="Form1" runat="server">
    <input type="hidden" id="configurationIsModified" runat="server" />
    <input type="hidden" id="jsAction" runat="server" />
    <span class="Title">DalleMex Configuration</span>
    <asp:ImageButton id="editModeImageButton" runat="server" ToolTip="Switch between Edit and Read Mode" AlternateText="Edit/Read" />
    <asp:ImageButton id="reloadImageButton" runat="server" ImageUrl="images/reload.png" ToolTip="Reload" AlternateText="Reload" />
    <asp:ImageButton id="saveImageButton" runat="server" ImageUrl="images/save.png" ToolTip="Save" AlternateText="Save" />
  </form>
</body>
</html>
