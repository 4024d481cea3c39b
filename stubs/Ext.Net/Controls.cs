// Stand-in for Ext.NET: buttons and menu items render as inputs that raise their Click DirectEvent,
// fields as inputs, selects and textareas that load what the browser posts.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Web.UI;

namespace Ext.Net
{
    public class Button : AbstractComponent
    {
        private ItemsCollection menu;

        public Button()
        {
            CssClass = "x-btn";
        }

        public Button(string text) : this()
        {
            Text = text;
        }

        public string Text
        {
            get { return (string)ViewState["Text"]; }
            set { ViewState["Text"] = value; }
        }

        public Icon Icon
        {
            get { return State.Get("Icon", default(Icon)); }
            set { State.Set("Icon", value); }
        }

        public string CommandName
        {
            get { return (string)ViewState["CommandName"]; }
            set { ViewState["CommandName"] = value; }
        }

        /// <summary>
        /// Menu items are added as child controls and render inline after the button's input, not
        /// as the drop-down menu Ext.NET opens on click.
        /// </summary>
        public ItemsCollection Menu
        {
            get { return menu ?? (menu = new ItemsCollection(this)); }
        }

        protected override HtmlTextWriterTag TagKey
        {
            get { return HtmlTextWriterTag.Span; }
        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            ClickInput.Render(writer, this, Text, "icon-" + Icon, ClickScript());
            base.RenderContents(writer);
        }
    }

    public class MenuItem : AbstractComponent
    {
        public string Text
        {
            get { return (string)ViewState["Text"]; }
            set { ViewState["Text"] = value; }
        }

        public string Tag
        {
            get { return (string)ViewState["Tag"]; }
            set { ViewState["Tag"] = value; }
        }

        public Icon Icon
        {
            get { return State.Get("Icon", default(Icon)); }
            set { State.Set("Icon", value); }
        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            ClickInput.Render(writer, this, Text, "x-menu-item icon-" + Icon, ClickScript());
        }
    }

    public class Label : AbstractComponent
    {
        /// <summary>
        /// Stored but not rendered: this Label has no RenderContents and draws an empty div,
        /// whereas an Ext.NET Label shows its text.
        /// </summary>
        public string Text
        {
            get { return (string)ViewState["Text"]; }
            set { ViewState["Text"] = value; }
        }

        public Icon Icon
        {
            get { return State.Get("Icon", default(Icon)); }
            set
            {
                State.Set("Icon", value);
                AddCls("icon-" + value);
            }
        }
    }

    public enum InputType
    {
        Text,
        Password
    }

    public class TextField : AbstractComponent, IPostBackDataHandler
    {
        public string Text
        {
            get { return (string)ViewState["Text"] ?? string.Empty; }
            set { ViewState["Text"] = value; }
        }

        public string Value
        {
            get { return Text; }
            set { Text = value; }
        }

        /// <summary>
        /// Becomes a placeholder attribute in this stub; Ext.NET draws FieldLabel as a label beside
        /// the field.
        /// </summary>
        public string FieldLabel { get; set; }

        public InputType InputType { get; set; }

        public void SelectText()
        {
            AddScript("document.getElementById('{0}').select();", ClientID);
        }

        protected override HtmlTextWriterTag TagKey
        {
            get { return HtmlTextWriterTag.Input; }
        }

        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            writer.AddAttribute(HtmlTextWriterAttribute.Type, InputType == InputType.Password ? "password" : "text");
            writer.AddAttribute(HtmlTextWriterAttribute.Name, UniqueID);
            writer.AddAttribute(HtmlTextWriterAttribute.Value, Text);
            if (!string.IsNullOrEmpty(FieldLabel))
            {
                writer.AddAttribute("placeholder", FieldLabel);
            }
            base.AddAttributesToRender(writer);
        }

        protected void RenderBaseAttributes(HtmlTextWriter writer)
        {
            base.AddAttributesToRender(writer);
        }

        public virtual bool LoadPostData(string postDataKey, NameValueCollection postCollection)
        {
            Text = postCollection[postDataKey];
            return false;
        }

        public void RaisePostDataChangedEvent()
        {
        }
    }

    /// <summary>
    /// Renders as the same single-line input as TextField and never outputs Cols or Rows, unlike
    /// Ext.NET, which renders a multi-line textarea.
    /// </summary>
    public class TextArea : TextField
    {
        public int Cols
        {
            get { return State.Get("Cols", 20); }
            set { State.Set("Cols", value); }
        }

        public int Rows
        {
            get { return State.Get("Rows", 2); }
            set { State.Set("Rows", value); }
        }
    }

    [Serializable]
    public class ListItem
    {
        public ListItem(string text, object value)
        {
            Text = text;
            Value = Convert.ToString(value);
        }

        public string Text { get; set; }

        public string Value { get; set; }
    }

    public enum DataLoadMode
    {
        Local
    }

    public enum TriggerAction
    {
        All
    }

    public class ComboBox : TextField
    {
        public ComboBox()
        {
            Items = new List<ListItem>();
        }

        public List<ListItem> Items { get; private set; }

        public ListItem SelectedItem
        {
            get { return Items.FirstOrDefault(m => m.Value == (string)ViewState["Selected"]); }
        }

        /// <summary>
        /// ForceSelection, TypeAhead, QueryMode and TriggerAction are only stored here; in Ext.NET
        /// they drive the browser-side combo's behaviour.
        /// </summary>
        public bool ForceSelection { get; set; }

        public bool TypeAhead { get; set; }

        public DataLoadMode QueryMode { get; set; }

        public TriggerAction TriggerAction { get; set; }

        public void Select(int index)
        {
            ViewState["Selected"] = index >= 0 && index < Items.Count ? Items[index].Value : null;
        }

        public void SetValue(string value)
        {
            ViewState["Selected"] = value;
        }

        public override bool LoadPostData(string postDataKey, NameValueCollection postCollection)
        {
            SetValue(postCollection[postDataKey]);
            return false;
        }

        protected override object SaveViewState()
        {
            return new Pair(base.SaveViewState(), Items);
        }

        protected override void LoadViewState(object savedState)
        {
            Pair state = (Pair)savedState;
            base.LoadViewState(state.First);
            Items = (List<ListItem>)state.Second;
        }

        protected override HtmlTextWriterTag TagKey
        {
            get { return HtmlTextWriterTag.Select; }
        }

        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            writer.AddAttribute(HtmlTextWriterAttribute.Name, UniqueID);
            RenderBaseAttributes(writer);
        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            foreach (ListItem item in Items)
            {
                writer.AddAttribute(HtmlTextWriterAttribute.Value, item.Value);
                if (item.Value == (string)ViewState["Selected"])
                {
                    writer.AddAttribute(HtmlTextWriterAttribute.Selected, "selected");
                }
                writer.RenderBeginTag(HtmlTextWriterTag.Option);
                writer.WriteEncodedText(item.Text);
                writer.RenderEndTag();
            }
        }
    }

    internal static class ClickInput
    {
        /// <summary>A button-like input that runs the given click script.</summary>
        public static void Render(HtmlTextWriter writer, AbstractComponent owner, string text, string cls, string onClick)
        {
            writer.AddAttribute(HtmlTextWriterAttribute.Type, "button");
            writer.AddAttribute(HtmlTextWriterAttribute.Class, cls);
            writer.AddAttribute(HtmlTextWriterAttribute.Value, text ?? string.Empty);
            if (onClick != null)
            {
                writer.AddAttribute(HtmlTextWriterAttribute.Onclick, onClick);
            }
            if (!owner.Enabled)
            {
                writer.AddAttribute(HtmlTextWriterAttribute.Disabled, "disabled");
            }
            writer.RenderBeginTag(HtmlTextWriterTag.Input);
            writer.RenderEndTag();
        }
    }
}
