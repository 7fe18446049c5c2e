// Client side of the HNConfiguration pages: the calls the server code writes (ccUpdate*,
// updateHeader, postback*, navOpenCaption, clearContents, the select lists) and the frames they
// reach (header, navigation, contentsCaption, contents; see Frames.htm). Edits go to the page's
// RemoteUpdate through rsCall (AMS.Web remote scripting); the reply is "changed" or "unchanged",
// then pairs "<>elementId<>html" to show.
function updateHeader(isModified) {
  if (top.header && top.header.configurationChanged) top.header.configurationChanged(isModified);
}

function ccReply(reply) {
  if (reply == null) return;
  var parts = reply.split('<>');
  updateHeader(parts[0] == 'changed');
  for (var i = 1; i + 1 < parts.length; i += 2) {
    var e = document.getElementById(parts[i]);
    if (e) e.innerHTML = parts[i + 1];
  }
}

function ccUpdateText(id) { ccReply(rsCall('RemoteUpdate', id, document.getElementById(id).value)); }
function ccUpdateCheck(id) { ccReply(rsCall('RemoteUpdate', id, document.getElementById(id).checked ? 'true' : 'false')); }
function ccUpdateRadio(id, value) { ccReply(rsCall('RemoteUpdate', id, value)); }

function ccUpdateService(scheduleId, startId) {
  var schedule = '', weekday = document.getElementById(startId + 'Weekday');
  for (var i = 0, r; (r = document.getElementById(scheduleId + '_' + i)) != null; i++) if (r.checked) schedule = r.value;
  weekday.style.display = schedule == 'weekly' ? 'inline' : 'none';
  ccReply(rsCall('RemoteUpdateService', scheduleId, schedule, startId, weekday.value, document.getElementById(startId).value));
}

function postbackNavigation() { top.navigation.location.href = top.navigation.location.href; }

function postbackContents(refId) {
  if (top.contents.updateContents) top.contents.updateContents(refId);
  else top.contents.location.href = top.contents.location.href;
}

function clearContents() {
  top.contents.location.href = 'about:blank';
  top.contentsCaption.location.href = 'Caption.aspx?text=';
}

function navOpenCaption(caption, id) {
  top.contentsCaption.location.href = 'Caption.aspx?text=' + encodeURIComponent(caption) + '&nodeId=' + id;
  return true;
}

// A new or renamed attribute: the name typed must not be one of the element's other attributes.
function changeAttributeName() {
  var name = document.getElementById('NewAttributeName').value;
  if ((';' + document.getElementById('caDisabledNames').value).indexOf(';' + name + ';') >= 0) {
    alert("The attribute '" + name + "' already exists.");
    document.getElementById('NewAttributeName').value = document.getElementById('caOldName').value;
    return;
  }
  document.getElementById('caNewName').value = name;
  postBackAttributeName();
}

// The pick lists (div "<name>" of "<name>Item<n>" rows) that fill a text box on double click:
// defines <name>Show, Hide, ItemClick, ItemMouseOver and ItemMouseOut.
function selectList(name) {
  var target = null, over = false;
  var list = function () { return document.getElementById(name); };
  window[name + 'Show'] = function (id) {
    var l = list(), t = document.getElementById(id);
    if (l.style.display != 'none') { l.style.display = 'none'; return; }
    target = t;
    var r = t.getBoundingClientRect();
    l.style.position = 'absolute';
    l.style.left = (r.left + window.pageXOffset) + 'px';
    l.style.top = (r.bottom + window.pageYOffset) + 'px';
    l.style.display = '';
  };
  window[name + 'Hide'] = function () { if (!over) list().style.display = 'none'; };
  window[name + 'ItemClick'] = function (value) {
    list().style.display = 'none';
    over = false;
    if (target == null) return;
    target.value = value;
    ccUpdateText(target.id);
  };
  window[name + 'ItemMouseOver'] = function (id) { over = true; document.getElementById(id).className += ' Over'; };
  window[name + 'ItemMouseOut'] = function (id) { over = false; var e = document.getElementById(id); e.className = e.className.replace(' Over', ''); };
}
