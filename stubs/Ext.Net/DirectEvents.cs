// Stand-in for Ext.NET: a DirectEvent is an ordinary postback that raises the handler with its
// ExtraParams; the browser posts them, evaluating the raw ones.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace Ext.Net
{
    public class ComponentDirectEvents
    {
        private readonly ComponentDirectEvent click = new ComponentDirectEvent();

        public ComponentDirectEvent Click
        {
            get { return click; }
        }
    }

    public class ComponentDirectEvent
    {
        public delegate void DirectEventHandler(object sender, DirectEventArgs e);

        public event DirectEventHandler Event;

        public ComponentDirectEvent()
        {
            EventMask = new EventMask();
            ExtraParams = new ParameterCollection();
        }

        public EventMask EventMask { get; private set; }

        public ParameterCollection ExtraParams { get; private set; }

        public bool HasHandlers
        {
            get { return Event != null; }
        }

        public void OnEvent(object sender, DirectEventArgs e)
        {
            if (Event != null)
            {
                Event(sender, e);
            }
        }
    }

    /// <summary>
    /// Only ShowMask is carried here; the Ext.NET EventMask also has settings such as the mask
    /// message and the mask target, which this stub does not have.
    /// </summary>
    public class EventMask
    {
        public bool ShowMask { get; set; }
    }

    public enum ParameterMode
    {
        Value,
        Raw
    }

    public class Parameter
    {
        public Parameter()
        {
        }

        public Parameter(string name, string value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; set; }

        public string Value { get; set; }

        public ParameterMode Mode { get; set; }
    }

    public class ParameterCollection : List<Parameter>
    {
    }

    public class DirectEventArgs : EventArgs
    {
        public DirectEventArgs(NameValueCollection extraParams)
        {
            ExtraParams = extraParams;
            Success = true;
        }

        public NameValueCollection ExtraParams { get; private set; }

        public bool Success { get; set; }

        public string ErrorMessage { get; set; }
    }
}
