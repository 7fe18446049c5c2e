// Smart navigation of the SmartNavControl: keeps the expanded sections (snExpand, "id;id;"), the
// focus (snFocus) and the scroll position (snScrollX/Y) across postbacks. The control writes
// snPrefix and snImgPath; this file is included at the end of the form.
function snField(name) { return document.getElementById(snPrefix + name); }

function snAddExpand(id) {
  var f = snField('snExpand');
  if ((';' + f.value).indexOf(';' + id + ';') < 0) f.value += id + ';';
}

function snShow(id, show) {
  var p = document.getElementById(id + 'Panel'), t = document.getElementById(id + 'Twistie');
  if (p) p.style.display = show ? '' : 'none';
  if (t) t.src = snImgPath + (show ? 'TMinus.png' : 'TPlus.png');
}

function snECIconClick(id) {
  var p = document.getElementById(id + 'Panel');
  if (p == null) return;
  var show = p.style.display == 'none';
  snShow(id, show);
  var f = snField('snExpand');
  f.value = (';' + f.value).split(';' + id + ';').join(';').substring(1);
  if (show) snAddExpand(id);
}

(function () {
  var ids = snField('snExpand').value.split(';');
  for (var i = 0; i < ids.length; i++) if (ids[i] != '') snShow(ids[i], true);
  var focus = document.getElementById(snField('snFocus').value);
  if (focus && focus.focus) focus.focus();
  window.scrollTo(parseInt(snField('snScrollX').value) || 0, parseInt(snField('snScrollY').value) || 0);
  window.onscroll = function () {
    snField('snScrollX').value = window.pageXOffset;
    snField('snScrollY').value = window.pageYOffset;
  };
})();
