// Stand-in for Ext.NET: the base of its components, an ordinary System.Web control that renders plain
// HTML, keeps its state in ViewState and raises its DirectEvents on an ordinary postback.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Ext.Net.Utilities;

namespace Ext.Net
{
    [AttributeUsage(AttributeTargets.Property)]
    public class MetaAttribute : Attribute
    {
    }

    [ParseChildren(true)]
    public abstract class AbstractComponent : WebControl, IPostBackEventHandler
    {
        private readonly ComponentDirectEvents directEvents = new ComponentDirectEvents();

        protected AbstractComponent() : base(HtmlTextWriterTag.Div)
        {
            ToolTips = new List<ToolTip>();
            State = new StateBagProxy(ViewState);
        }

        /// <summary>
        /// Stored but never written out by these stub components, while Ext.NET applies StyleSpec
        /// as inline CSS.
        /// </summary>
        public string StyleSpec { get; set; }

        /// <summary>
        /// None of these stub components render ToolTips; Ext.NET shows them as hover tips.
        /// </summary>
        public List<ToolTip> ToolTips { get; private set; }

        public StateBagProxy State { get; private set; }

        public ComponentDirectEvents DirectEvents
        {
            get { return directEvents; }
        }

        /// <summary>
        /// Always an empty collection here; in Ext.NET a component lists its configured properties
        /// in it.
        /// </summary>
        public virtual ConfigOptionsCollection ConfigOptions
        {
            get { return new ConfigOptionsCollection(); }
        }

        public void AddCls(string cls)
        {
            RemoveCls(cls);
            CssClass = (CssClass + " " + cls).Trim();
        }

        public void RemoveCls(string cls)
        {
            CssClass = string.Join(" ", CssClass.Split(' ').Where(c => c.Length > 0 && c != cls));
        }

        public void Enable(bool value)
        {
            Enabled = true;
        }

        public void Disable(bool value)
        {
            Enabled = false;
        }

        public void AddScript(string format, params object[] args)
        {
            X.AddScript(string.Format(format, args));
        }

        /// <summary>The browser call that raises the Click DirectEvent, or null when nothing handles it.</summary>
        protected string ClickScript()
        {
            if (!directEvents.Click.HasHandlers || Page == null)
            {
                return null;
            }
            Page.ClientScript.GetPostBackEventReference(this, string.Empty);
            string parameters = string.Join(",", directEvents.Click.ExtraParams.Select(p =>
                JSON.Quote(p.Name) + ":" + (p.Mode == ParameterMode.Raw ? p.Value : JSON.Quote(p.Value))));
            return "Ext.directEvent('" + UniqueID + "',{" + parameters + "});return false;";
        }

        public void RaisePostBackEvent(string eventArgument)
        {
            DirectEventArgs args = new DirectEventArgs(HttpUtility.ParseQueryString(Page.Request.Form[X.ExtraParamsField] ?? string.Empty));
            directEvents.Click.OnEvent(this, args);
            if (!args.Success)
            {
                X.Msg.Show(new MessageBoxConfig { Title = "Error", Message = args.ErrorMessage, Buttons = MessageBox.Button.OK, Icon = MessageBox.Icon.ERROR });
            }
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            X.Register(Page);
        }
    }

    /// <summary>Typed access to a component's ViewState.</summary>
    public class StateBagProxy
    {
        private readonly StateBag bag;

        public StateBagProxy(StateBag bag)
        {
            this.bag = bag;
        }

        public T Get<T>(string key, T defaultValue)
        {
            object value = bag[key];
            return value == null ? defaultValue : (T)value;
        }

        public void Set(string key, object value)
        {
            bag[key] = value;
        }
    }

    public enum JsonMode
    {
    }

    /// <summary>
    /// Both this constructor and ConfigOption's drop their arguments; Ext.NET keeps them to
    /// serialize a component's configuration.
    /// </summary>
    public class SerializationOptions
    {
        public SerializationOptions(string name, JsonMode mode)
        {
        }
    }

    public class ConfigOption
    {
        public ConfigOption(string name, SerializationOptions options, object defaultValue, object value)
        {
        }
    }

    public class ConfigOptionsCollection : Dictionary<string, ConfigOption>
    {
    }

    public class ToolTip
    {
        public Icon Icon { get; set; }

        public string Html { get; set; }

        public string Title { get; set; }
    }

    public enum Icon
    {
        Information, Exclamation, Find, Table, Add, ArrowDown, ArrowInout, ArrowUp, Bug, BugSolid, Cancel,
        PageExcel, PageGo, PageWord, Printer, Reload, Report, Save, TableAdd, TableDelete, TableEdit,
        TableMultiple, TableRefresh, TableRelationship, TableRowDelete, TableRowInsert, ZoomHalf
    }
}
