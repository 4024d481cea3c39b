// Stand-in for Ext.NET: containers render as divs holding their Items, which are also their child controls.
using System;
using System.Collections.ObjectModel;
using System.Web.UI;

namespace Ext.Net
{
    public class ItemsCollection : Collection<AbstractComponent>
    {
        private readonly Control owner;

        public ItemsCollection(Control owner)
        {
            this.owner = owner;
        }

        public AbstractComponent Find(Predicate<AbstractComponent> match)
        {
            foreach (AbstractComponent item in this)
            {
                if (match(item))
                {
                    return item;
                }
            }
            return null;
        }

        protected override void InsertItem(int index, AbstractComponent item)
        {
            base.InsertItem(index, item);
            int at = index + 1 < Count ? owner.Controls.IndexOf(this[index + 1]) : -1;
            if (at >= 0)
            {
                owner.Controls.AddAt(at, item);
            }
            else
            {
                owner.Controls.Add(item);
            }
        }
    }

    public abstract class AbstractContainer : AbstractComponent
    {
        private ItemsCollection items;

        public ItemsCollection Items
        {
            get { return items ?? (items = new ItemsCollection(this)); }
        }

        public string Title
        {
            get { return (string)ViewState["Title"]; }
            set { ViewState["Title"] = value; }
        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            if (!string.IsNullOrEmpty(Title))
            {
                writer.AddAttribute(HtmlTextWriterAttribute.Class, "x-title");
                writer.RenderBeginTag(HtmlTextWriterTag.Div);
                writer.WriteEncodedText(Title);
                writer.RenderEndTag();
            }
            base.RenderContents(writer);
        }
    }

    /// <summary>
    /// A plain div here; Ext.NET's Viewport sizes itself to fill the whole browser window.
    /// </summary>
    public class Viewport : AbstractContainer
    {
    }

    /// <summary>
    /// A div in the page flow here, where Ext.NET shows a floating, movable window.
    /// </summary>
    public class Window : AbstractContainer
    {
    }

    public class Panel : AbstractContainer
    {
    }

    /// <summary>
    /// Renders every item one after another with no tab strip; Ext.NET shows one tab's item at a
    /// time.
    /// </summary>
    public class TabPanel : AbstractContainer
    {
    }

    public class Toolbar : AbstractContainer
    {
    }

    /// <summary>
    /// Just a container div here, not the Ext.NET data grid.
    /// </summary>
    public class GridPanel : AbstractContainer
    {
    }

    public class ButtonGroup : AbstractContainer
    {
        public int MinWidth
        {
            get { return State.Get("MinWidth", 0); }
            set
            {
                State.Set("MinWidth", value);
                Style["min-width"] = value + "px";
            }
        }
    }

    public class Menu : AbstractContainer
    {
        public void Add(AbstractComponent item)
        {
            Items.Add(item);
        }
    }

    public class ToolbarTextItem : AbstractComponent
    {
        public ToolbarTextItem()
        {
            CssClass = "x-toolbar-text";
        }

        public string Text
        {
            get { return (string)ViewState["Text"]; }
            set { ViewState["Text"] = value; }
        }

        protected override HtmlTextWriterTag TagKey
        {
            get { return HtmlTextWriterTag.Span; }
        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            writer.WriteEncodedText(Text ?? string.Empty);
        }
    }

    public class ToolbarSeparator : AbstractComponent
    {
        protected override HtmlTextWriterTag TagKey
        {
            get { return HtmlTextWriterTag.Span; }
        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            writer.Write(" | ");
        }
    }

    /// <summary>
    /// An empty span here; in an Ext.NET toolbar it stretches to push later items to the right.
    /// </summary>
    public class ToolbarFill : AbstractComponent
    {
        protected override HtmlTextWriterTag TagKey
        {
            get { return HtmlTextWriterTag.Span; }
        }
    }

    public class StatusBarStatusConfig
    {
        public Icon Icon { get; set; }

        public string Text { get; set; }
    }

    public class StatusBar : AbstractContainer
    {
        public void SetStatus(StatusBarStatusConfig config)
        {
            ViewState["StatusText"] = config.Text;
            ViewState["StatusIcon"] = config.Icon;
        }

        public void ClearStatus()
        {
            ViewState.Remove("StatusText");
            ViewState.Remove("StatusStyle");
        }

        public void ApplyStyles(string style)
        {
            ViewState["StatusStyle"] = style;
        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            writer.AddAttribute(HtmlTextWriterAttribute.Class, "x-status-text icon-" + ViewState["StatusIcon"]);
            if (ViewState["StatusStyle"] != null)
            {
                writer.AddAttribute(HtmlTextWriterAttribute.Style, (string)ViewState["StatusStyle"]);
            }
            writer.RenderBeginTag(HtmlTextWriterTag.Span);
            writer.WriteEncodedText((string)ViewState["StatusText"] ?? string.Empty);
            writer.RenderEndTag();
            base.RenderContents(writer);
        }
    }
}
