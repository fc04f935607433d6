namespace CYVARO.RPA.Plugin.IE.Core
{
    /// <summary>
    /// The scripts Utils.InjectJavaScript puts into a page: the functions the driver and the selector
    /// engine call by name (GetType, GetIEVersion, getScroll, scrollStep, __rpa_query, __rpa_foundAt and the
    /// unique-id counter), and for IE below 9 a querySelectorAll. Written for IE's JScript (ES3).
    /// </summary>
    public class ScriptLibrary
    {
        /// <summary>The marker GetType answers once injected, and the document mode.</summary>
        public string TypeMarkerScript()
        {
            return @"
function GetType() { return 'IE'; }
function GetIEVersion() { return document.documentMode ? document.documentMode : 7; }";
        }

        /// <summary>
        /// Scrolling, the selector query (__rpa_query keeps its matches for __rpa_foundAt and returns their
        /// count) and the data-uniqueid counter.
        /// </summary>
        public string SelectorScript()
        {
            return @"
var __rpa_found = [];
var __rpa_uid;
function getScroll(which) {
  var d = document.documentElement, b = document.body;
  return which == 'getScrollLeft' ? (d.scrollLeft || b.scrollLeft) : (d.scrollTop || b.scrollTop);
}
function scrollStep(selector, which, value) {
  var n = parseInt(value, 10);
  if (which == 'getScrollLeft') { window.scrollBy(n, 0); } else { window.scrollBy(0, n); }
  return getScroll(which);
}
function __rpa_css(segments) {
  var path = [], text = null;
  for (var i = 0; i < segments.length; i++) {
    var s = segments[i], part = s.Name;
    if (part == '#text') { continue; }
    for (var j = 0; s.Props && j < s.Props.length; j++) {
      var p = s.Props[j];
      if (String(p.Accurate) != 'true') { continue; }
      if (p.Name == 'id') { part += '#' + p.Value; }
      else if (p.Name == 'index') { part += ':nth-of-type(' + p.Value + ')'; }
      else if (p.Name == 'innerText') { text = p.Value; }
      else { part += '[' + p.Name + '=""' + p.Value + '""]'; }
    }
    path.push(part);
  }
  return { css: path.join(' '), text: text };
}
function __rpa_query(selector, css) {
  var q = __rpa_css(eval('(' + selector + ')'));
  var list = document.querySelectorAll(css ? css : q.css);
  __rpa_found = [];
  for (var i = 0; i < list.length; i++) {
    if (q.text == null || list[i].innerText == q.text) { __rpa_found.push(list[i]); }
  }
  return __rpa_found.length;
}
function __rpa_foundAt(index) { return __rpa_found[index]; }
function GetUniqueId() { return __rpa_uid; }
function InitUniqueId() { __rpa_uid = 0; }
function SetUniqueId() { __rpa_uid++; }
function SetUniqueIdArray(path, index) {
  var ids = [];
  if (__rpa_uid == null) { __rpa_uid = 0; }
  for (var i = 0; i < __rpa_found.length; i++) {
    if (index != -1 && i != index) { continue; }
    __rpa_uid++;
    var id = path + '/' + __rpa_uid;
    __rpa_found[i].setAttribute('data-uniqueid', id);
    ids.push(id + '/' + __rpa_found[i].tagName);
  }
  return ids.join(',');
}";
        }

        /// <summary>querySelectorAll for documents that lack it (IE 7 and quirks mode).</summary>
        public string DynamicInject()
        {
            return @"
if (!document.querySelectorAll) {
  document.querySelectorAll = function (selector) {
    var style = document.createElement('style');
    document.getElementsByTagName('head')[0].appendChild(style);
    document.__qsa = [];
    style.styleSheet.cssText = selector + '{x-qsa:expression(document.__qsa && document.__qsa.push(this))}';
    window.scrollBy(0, 0);
    style.parentNode.removeChild(style);
    var found = document.__qsa;
    document.__qsa = null;
    return found;
  };
}";
        }
    }
}
