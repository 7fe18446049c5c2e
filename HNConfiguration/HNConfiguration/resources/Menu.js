// Drop-down menus of the HnMenu controls. mShow opens the menu below the clicked button with the
// items whose indexes are listed ("0;2;") enabled; a chosen item posts back mSourceId + "::item".
// mHide closes it unless the pointer is over one of its items (mCancel).
var mSourceId = '';
var mCancel = false;

function mShow(menuId, sourceId, count, enabledItems) {
  var e = window.event, m = document.getElementById(menuId);
  if (e && e.preventDefault) e.preventDefault();
  if (m == null) return;
  mSourceId = sourceId;
  var enabled = ';' + enabledItems;
  for (var i = 0; i < count; i++) {
    var on = enabled.indexOf(';' + i + ';') >= 0;
    document.getElementById(menuId + '_' + i + 'e').style.display = on ? '' : 'none';
    document.getElementById(menuId + '_' + i + 'd').style.display = on ? 'none' : '';
  }
  var b = e ? (e.currentTarget || e.srcElement) : null;
  if (b && b.getBoundingClientRect) {
    var r = b.getBoundingClientRect();
    m.style.left = (r.left + window.pageXOffset) + 'px';
    m.style.top = (r.bottom + window.pageYOffset) + 'px';
  }
  m.style.visibility = 'visible';
}

function mHide(menuId) {
  if (mCancel) return;
  var m = document.getElementById(menuId);
  if (m != null) m.style.visibility = 'hidden';
}
