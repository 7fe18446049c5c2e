// Client side of the HNFieldMappingAdmin pages: the calls the server code writes (ccUpdate*,
// fileSelected, the caption's enable check) and the frames they reach (header, navigation,
// contentsCaption, contents; see Frames.htm). Edits go to the page's RemoteUpdate(rsElementId, id,
// value) through rsCall (AMS.Web remote scripting); the reply is "changed" or "unchanged", then
// "<>elementId" when the navigation shows the edited name, or pairs "<>id<>text" to show.
function updateHeader(isModified) {
  if (top.header && top.header.configurationChanged) top.header.configurationChanged(isModified);
}

function reloadFrame(f) { f.location.href = f.location.href; }

function ccReply(reply) {
  if (reply == null) return;
  var parts = reply.split('<>');
  updateHeader(parts[0] == 'changed');
  if (parts.length == 2) reloadFrame(top.navigation);
  for (var i = 1; i + 1 < parts.length; i += 2) {
    var e = document.getElementById(parts[i]);
    if (e) e.innerHTML = parts[i + 1];
  }
}

function ccUpdate(id, value) {
  if (typeof rsElementId == 'undefined') {
    // The caption's enable check.
    ccReply(rsCall('RemoteEnabledCheckChanged', id, value));
    reloadFrame(top.navigation);
    reloadFrame(top.contents);
  } else {
    ccReply(rsCall('RemoteUpdate', rsElementId, id, value));
  }
}

function ccUpdateText(id) { ccUpdate(id, document.getElementById(id).value); }
function ccUpdateCheck(id) { ccUpdate(id, document.getElementById(id).checked ? 'true' : 'false'); }
function ccUpdateRadio(id, value) { ccUpdate(id, value); }

// A file was chosen in FieldMappingFileSelectForm: every frame shows it.
function fileSelected(filePath) {
  reloadFrame(top.header);
  reloadFrame(top.navigation);
  top.contentsCaption.location.href = 'Caption.aspx?text=' + encodeURIComponent(filePath);
  top.contents.location.href = 'FieldMappingFileForm.aspx';
}

function saveAs() {
  var name = document.getElementById('saveAsFileName').value;
  var attributes = (document.getElementById('saveAsFAHidden').checked ? 'Hidden;' : '') +
    (document.getElementById('saveAsFAReadOnly').checked ? 'ReadOnly;' : '');
  var reply = rsCall('RemoteSaveAs', name, 'false', attributes);
  if (reply == 'File already exists.' && confirm(reply + ' Replace it?')) reply = rsCall('RemoteSaveAs', name, 'true', attributes);
  alert(reply == 'saved' ? 'Saved as ' + name + '.' : reply);
}
