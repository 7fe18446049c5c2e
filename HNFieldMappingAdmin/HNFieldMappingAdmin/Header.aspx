<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="Header.aspx.cs" Inherits="HNFieldMappingAdmin.Header" %>
<html>
<head>
  <title>Header</title>
  <link rel="stylesheet" type="text/css" href="resources/HNConfiguration.css" />
  <script type="text/javascript">
    // Called by the other frames when the mapping file changes; the save button shows the state.
    function configurationChanged(isModified) {
      document.getElementById('configurationIsModified').value = isModified ? 'true' : 'false';
      var s = document.getElementById('saveImageButton');
      if (s) s.className = isModified ? 'Modified' : '';
    }
    function reloadFrame(f) { f.location.href = f.location.href; }
    function save() { rsCall('RemoteSave', ''); configurationChanged(false); }
    // Runs the step the server names in jsAction after a button's postback.
    function runAction() {
      switch (document.getElementById('jsAction').value) {
        case 'reloadContents': reloadFrame(top.navigation); reloadFrame(top.contentsCaption); reloadFrame(top.contents); break;
        case 'preSelectFile': if (!confirm('Discard the changes?')) break;
        case 'selectFile': top.contents.location.href = 'FieldMappingFileSelectForm.aspx'; break;
        case 'preSave': if (confirm('Save the field mapping file?')) save(); break;
        case 'preSaveAnyway': if (confirm('The file has not changed. Save it anyway?')) save(); break;
        case 'preSaveAs': top.contents.location.href = 'FieldMappingFileSaveAs.aspx'; break;
      }
      document.getElementById('jsAction').value = '';
    }
  </script>
</head>
<body class="Header" onload="runAction()">
  <form id="Form1" runat="server">
    <input type="hidden" id="configurationIsModified" runat="server" />
    <input type="hidden" id="jsAction" runat="server" />
    <span class="Title">DalleMex Field Mapping</span>
    <asp:ImageButton id="editModeImageButton" runat="server" AlternateText="Edit/Read" />
    <asp:ImageButton id="selectImagebutton" runat="server" ImageUrl="images/select.png" ToolTip="Select a file" AlternateText="Select" />
    <asp:ImageButton id="reloadImageButton" runat="server" ImageUrl="images/reload.png" ToolTip="Reload" AlternateText="Reload" />
    <asp:ImageButton id="saveImageButton" runat="server" ImageUrl="images/save.png" ToolTip="Save" AlternateText="Save" />
    <asp:ImageButton id="saveAsImageButton" runat="server" ImageUrl="images/saveAs.png" ToolTip="Save as" AlternateText="Save as" />
  </form>
</body>
</html>
