// Stand-in for Ext.NET: X.AddScript and X.Msg queue scripts for the current request, and the page runs
// them when it loads; a small client script gives the browser the calls they make.
using System.Collections;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using Ext.Net.Utilities;

namespace Ext.Net
{
    public static class X
    {
        public const string ExtraParamsField = "__extraParams";

        private const string ClientLibrary = @"
var Ext = {
  directEvent: function (target, params) {
    var pairs = [];
    for (var name in params) { pairs.push(encodeURIComponent(name) + '=' + encodeURIComponent(params[name])); }
    document.getElementById('__extraParams').value = pairs.join('&');
    __doPostBack(target, '');
  },
  Msg: {
    box: function () {
      var box = document.getElementById('x-msg');
      if (!box) { box = document.createElement('div'); box.id = 'x-msg'; box.className = 'x-msg'; document.body.appendChild(box); }
      box.innerHTML = ''; box.style.display = 'block';
      return box;
    },
    add: function (box, tag, cls, text) {
      var el = document.createElement(tag); el.className = cls;
      if (text != null) { el.innerHTML = text; }
      box.appendChild(el); return el;
    },
    show: function (cfg) {
      var box = Ext.Msg.box();
      Ext.Msg.add(box, 'div', 'x-msg-title', cfg.title);
      Ext.Msg.add(box, 'div', 'x-msg-body ' + (cfg.icon || ''), cfg.msg);
      if (cfg.progress) { Ext.Msg.add(box, 'div', 'x-msg-progress', cfg.progressText); }
      if (cfg.buttons) {
        var ok = Ext.Msg.add(box, 'button', 'x-msg-ok', 'OK'); ok.type = 'button';
        ok.onclick = function () {
          var input = document.getElementById('x-msg-input');
          Ext.Msg.hide();
          if (cfg.fn) { cfg.fn('ok', input ? input.value : ''); }
        };
      }
      return box;
    },
    prompt: function (title, msg, fn, scope, multiline, value) {
      var box = Ext.Msg.show({ title: title, msg: msg, buttons: 'OK', fn: fn });
      var input = document.createElement('input'); input.id = 'x-msg-input'; input.value = value || '';
      box.insertBefore(input, box.lastChild);
    },
    updateProgress: function (value, text) {
      var bar = document.querySelector('#x-msg .x-msg-progress');
      if (bar) { bar.innerHTML = text; bar.setAttribute('data-value', value); }
    },
    hide: function () {
      var box = document.getElementById('x-msg');
      if (box) { box.style.display = 'none'; }
    }
  }
};";

        public static MessageBox Msg
        {
            get { return new MessageBox(); }
        }

        public static void AddScript(string script)
        {
            Scripts.Add(script);
        }

        private static List<string> Scripts
        {
            get
            {
                HttpContext context = HttpContext.Current;
                if (context == null)
                {
                    return new List<string>();
                }
                List<string> scripts = context.Items[typeof(X)] as List<string>;
                if (scripts == null)
                {
                    context.Items[typeof(X)] = scripts = new List<string>();
                }
                return scripts;
            }
        }

        /// <summary>Gives the page the client library and, once it has handled the request, the queued scripts.</summary>
        internal static void Register(Page page)
        {
            if (page.Items.Contains(typeof(X)))
            {
                return;
            }
            page.Items[typeof(X)] = true;
            page.ClientScript.RegisterClientScriptBlock(typeof(X), "library", ClientLibrary, true);
            page.ClientScript.RegisterHiddenField(ExtraParamsField, string.Empty);
            page.PreRenderComplete += delegate
            {
                if (!ResourceManager.AjaxSuccess)
                {
                    Msg.Show(new MessageBoxConfig { Title = "Error", Message = ResourceManager.AjaxErrorMessage, Buttons = MessageBox.Button.OK, Icon = MessageBox.Icon.ERROR });
                }
                page.ClientScript.RegisterStartupScript(typeof(X), "scripts",
                    "window.onload = function () {\n" + string.Join("\n", Scripts) + "\n};", true);
            };
        }
    }

    public class JFunction
    {
        public string Fn { get; set; }
    }

    public class MessageBoxConfig
    {
        public string Title { get; set; }
        public string Message { get; set; }
        public MessageBox.Button Buttons { get; set; }
        public MessageBox.Icon Icon { get; set; }
        public bool Modal { get; set; }
        public JFunction Fn { get; set; }
        public string ProgressText { get; set; }
        public int Width { get; set; }
        public bool Progress { get; set; }
        public bool Closable { get; set; }
    }

    public class MessageBox
    {
        public enum Button
        {
            NONE,
            OK
        }

        public enum Icon
        {
            NONE,
            ERROR,
            INFO
        }

        private string script;

        public void Show(MessageBoxConfig config)
        {
            Hashtable cfg = new Hashtable();
            cfg["title"] = config.Title;
            cfg["msg"] = config.Message;
            // Show passes on only the title, message, buttons, icon, handler and progress
            // settings, so Modal, Width and Closable never reach the browser, whereas Ext.NET
            // sends them to its client message box.
            cfg["buttons"] = config.Buttons == Button.NONE ? null : config.Buttons.ToString();
            cfg["icon"] = "x-msg-" + config.Icon.ToString().ToLower();
            cfg["fn"] = config.Fn;
            cfg["progress"] = config.Progress;
            cfg["progressText"] = config.ProgressText;
            X.AddScript("Ext.Msg.show(" + JSON.Serialize(cfg) + ");");
        }

        public MessageBox Prompt(string title, string message, JFunction fn, object scope, bool multiline, string value)
        {
            // The scope is always written as null, and the client prompt always shows a one-line
            // input whatever multiline says, unlike Ext.NET, which draws a multi-line box when
            // asked.
            script = "Ext.Msg.prompt(" + JSON.Quote(title) + "," + JSON.Quote(message) + "," + JSON.Serialize(fn) + ",null,"
                + JSON.Serialize(multiline) + "," + JSON.Serialize(value) + ");";
            return this;
        }

        public void Show()
        {
            X.AddScript(script);
        }

        public void UpdateProgress(float value, string text)
        {
            X.AddScript("Ext.Msg.updateProgress(" + JSON.Serialize(value) + "," + JSON.Serialize(text) + ");");
        }

        public void Hide()
        {
            X.AddScript("Ext.Msg.hide();");
        }
    }

    /// <summary>The page's resource manager; AjaxSuccess and AjaxErrorMessage hold for the current request.</summary>
    public class ResourceManager : Control
    {
        public static bool AjaxSuccess
        {
            get { return HttpContext.Current == null || !(HttpContext.Current.Items["AjaxSuccess"] is bool) || (bool)HttpContext.Current.Items["AjaxSuccess"]; }
            set { HttpContext.Current.Items["AjaxSuccess"] = value; }
        }

        public static string AjaxErrorMessage
        {
            get { return HttpContext.Current == null ? null : (string)HttpContext.Current.Items["AjaxErrorMessage"]; }
            set { HttpContext.Current.Items["AjaxErrorMessage"] = value; }
        }
    }
}
