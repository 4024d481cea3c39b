/*
 * Provides shared helpers for building Ext.Net components from server-sent field arrays and for
 * exchanging messages with the server. BuildBaseComponent reads a component's settings from two
 * string arrays and fills in its ID, enablement, focus and blur modes, tooltip, styles and
 * function-key list, which BuildConfigOptions later sends to the client. Messages go through one
 * WebSocketIO connection per call, opened and closed inside Communicate. The page overload adds
 * the session's connect URL and session id. The character constants are the delimiters that
 * callers use to split and join message fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Configuration;
using System.Web.UI;
using System.Drawing;

using Ext.Net;

using Ellano.Core.Engine;

using ZALLAFEN.Core.Engine.Utilities;
using TalreFen.Core.Interfaces;
using TalreFen.Core.Enums;

namespace TalreFen.Core.Classes
{
    public static class Functions
    {
        /// <summary>
        /// Single-character delimiters of the server message format: elsewhere VM separates fields
        /// and SVM separates sub-fields, and AMP separates the parts of a font setting in
        /// CalcFontCss.
        /// </summary>
        public const char RM = (char)255;
        public const char AM = (char)254;
        public const char VM = (char)253;
        public const char SVM = (char)252;
        public const char TM = (char)251;
        public const char AR = (char)250;
        public const char NL = (char)249;
        public const char SB = (char)248;
        public const char DA = (char)247;
        public const char NC = (char)246;
        public const char ESC = (char)27;
        public const char AMP = (char)38;

        public static void BuildBaseComponent(object baseComponent, string[] properties, string[] addProps)
        {
            // The same object is cast twice, so it must be both an AbstractComponent and an
            // IComponent; otherwise an InvalidCastException is thrown.
            Ext.Net.AbstractComponent component = (Ext.Net.AbstractComponent)baseComponent;
            IComponent baseParts = (IComponent)baseComponent;

            component.ID = properties[(int)ScreenLoadBar.Id];
            // A Disabled flag of "1" disables the component, and any other value, including empty,
            // leaves it enabled.
            baseParts.ToggleEnablement(!addProps[(int)ScreenLoadAdd.Disabled].Equals("1"));
            // An empty OnFocus entry falls back to Notify_OnChange, while an empty OnBlur entry
            // falls back to Notify_Always.
            baseParts.FocusType = CalcFocusType<FocusNotify>(FocusNotify.Notify_OnChange, addProps[(int)ScreenLoadAdd.OnFocus]);
            baseParts.BlurType = CalcFocusType<BlurNotify>(BlurNotify.Notify_Always, addProps[(int)ScreenLoadAdd.OnBlur]);
            if (!properties[(int)ScreenLoadBar.Tooltip].Equals(string.Empty))
            {
                component.ToolTips.Add(BuildToolTip(properties[(int)ScreenLoadBar.Tooltip]));
            }
            string css = CalcFontCss(properties[(int)ScreenLoadBar.ComponentFont], addProps[(int)ScreenLoadAdd.AsLabel].Equals("1"));
            if (!string.IsNullOrEmpty(css))
            {
                // Styles are appended to StyleSpec rather than assigned, so the font and alignment
                // CSS add to any style already set.
                component.StyleSpec += css;
            }
            css = CalcAlignmentCss(addProps[(int)ScreenLoadAdd.Alignment]);
            if (!string.IsNullOrEmpty(css))
            {
                component.StyleSpec += css;
            }

            // The function-key list is stored on the component so that BuildConfigOptions can
            // serialize it as the "toolbars" option.
            baseParts.BarOptions = AddFunctionKeys(addProps);
        }

        public static void ChangeStyle(AbstractComponent component, bool value)
        {
            if (value)
            {
                component.AddCls("focusStyle"); // InUnit Field Set
            }
            else
            {
                component.RemoveCls("focusStyle");
            }
        }

        public static void BuildConfigOptions(ConfigOptionsCollection baseOptions, IComponent component)
        {
            // Each option carries the component's current value next to a default, and the
            // enum-typed values are sent as their integer form.
            baseOptions.Add("serverValue", new ConfigOption("serverValue", null, string.Empty, component.ServerValue));
            baseOptions.Add("toolBars", new ConfigOption("toolbars", new SerializationOptions("toolbars", (JsonMode)11), new List<string>(), component.BarOptions));
            baseOptions.Add("focusType", new ConfigOption("focusType", null, Language.GetEnumInt<FocusNotify>(FocusNotify.Notify_OnChange), Language.GetEnumInt<FocusNotify>(component.FocusType)));
            baseOptions.Add("blurType", new ConfigOption("blurType", null, Language.GetEnumInt<BlurNotify>(BlurNotify.Notify_OnChange), Language.GetEnumInt<BlurNotify>(component.BlurType)));
        }

        public static T CalcFocusType<T>(T defaultType, string value)
        {
            // An empty string returns the default. A non-numeric value throws FormatException from
            // Convert.ToInt32, and a null value throws when Equals is called on it.
            if (!value.Equals(string.Empty))
            {
                return Language.GetEnum<T>(Convert.ToInt32(value));
            }
            return defaultType;
        }

        public static List<string> AddFunctionKeys(string[] data)
        {
            List<string> barOptions = new List<string>();

            // F1 is always present and always first. F2 to F4 follow in that order, each only when
            // its flag is exactly "1"; for example, flags F2="0", F3="1", F4="1" give [F1, F3,
            // F4].
            barOptions.Add("F1");
            if (data[(int)ScreenLoadAdd.F2Signal].Equals("1") || data[(int)ScreenLoadAdd.F3Signal].Equals("1") || 
                data[(int)ScreenLoadAdd.F4Signal].Equals("1"))
            {
                if (data[(int)ScreenLoadAdd.F2Signal].Equals("1"))
                {
                    barOptions.Add("F2");
                }
                if (data[(int)ScreenLoadAdd.F3Signal].Equals("1"))
                {
                    barOptions.Add("F3");
                }
                if (data[(int)ScreenLoadAdd.F4Signal].Equals("1"))
                {
                    barOptions.Add("F4"); 
                }
            }

            return barOptions;
        }

        public static Ext.Net.ToolTip BuildToolTip(string data)
        {
            Ext.Net.ToolTip tip = new Ext.Net.ToolTip();
            tip.Icon = Ext.Net.Icon.Information;
            // The text is set as the tip's HTML under a fixed "Information" title and icon.
            tip.Html = data;
            tip.Title = "Information";

            return tip;
        }

        public static string CalcFontCss(string fontString, bool fixedFont)
        {
            // The font string is split on AMP into at least ComponentFont.Fonts parts, so the Size
            // and Style indexes can be read without a range check.
            string[] values = Language.FormulateArray(fontString, AMP, (int)ComponentFont.Fonts);
            int fontSize = 0;
            string fontName = string.Empty;

            if (!values[(int)ComponentFont.Size].Equals(string.Empty))
            {
                // A non-numeric size throws FormatException.
                fontSize = Convert.ToInt32(values[(int)ComponentFont.Size]);
            }
            if (!values[(int)ComponentFont.Style].Equals(string.Empty))
            {
                fontName = values[(int)ComponentFont.Style];
            }
            
            return null;
        }

        public static Color GetColor(string data, Color defaultColor)
        {
            try
            {
            // Only the codes "B", "G" and "b" are recognized, and matching is case-sensitive. A
            // null code throws inside Equals, which the catch turns into the default colour.
            if (data.Equals("B")) // Blue
            {
                return Color.Blue;
            }
            else if (data.Equals("G")) // Green
            {
                return Color.Green;
            }
            else if (data.Equals("b")) // blue 3 - 153,204,255
            {
                return Color.FromArgb(153, 204, 255);
            }
                return defaultColor;

            }
            catch 
            {
                return defaultColor;
            }
        }

        public static string GetHTMLColor(Color color)
        {
            // ToArgb formatted as X8 gives AARRGGBB, and dropping the first two characters removes
            // the alpha. For example, Color.FromArgb(153, 204, 255) becomes FF99CCFF, which
            // returns "#99CCFF".
            string value = color.ToArgb().ToString("X8");
            return "#" + value.Substring(2);
        }

        public static string CalcAlignmentCss(string data)
        {
            return null;
        }

        public static string Communicate(string data, Page page)
        {
            string sessionId = null;

            // A session id from the query is taken only when it is the one this user's session holds
            if (page.Request.QueryString["sessionId"] != null && page.Request.QueryString["sessionId"].Equals(Convert.ToString(page.Session["baseSessionId"])))
            {
                sessionId = page.Request.QueryString["sessionId"];
            }
            else
            {
                sessionId = Convert.ToString(page.Session["baseSessionId"]);
            }

            // The reply is the first element of the result pair; the session id that the
            // connection reports is dropped here.
            return Communicate(data, Convert.ToString(page.Session["ConnectURL"])
                + "?ReadOnly=1" + "&Session=" + HttpUtility.UrlEncode(sessionId))[0];
        }

        /// <summary>
        /// Throws unless the host is one of the servers that the appSettings key "Servers" lists (separated by ';')
        /// </summary>
        public static void CheckServer(string host)
        {
            // A missing "Servers" setting is treated as an empty list. The comparison is exact and
            // case-sensitive.
            if (!(WebConfigurationManager.AppSettings["Servers"] ?? string.Empty).Split(';').Contains(host))
            {
                throw new Exception("Unknown Server - " + host);
            }
        }

        public static string[] Communicate(string data, string connectUrl)
        {
            WebSocketIO service = new WebSocketIO();
            // Connect is outside the try, so a failed connect throws without calling Disconnect.
            // Once connected, Disconnect always runs, whether the write succeeds or throws.
            service.Connect(connectUrl);
            try
            {
                string result = service.WriteLength(data);

                // Element 0 is the server's reply and element 1 is the session id the connection
                // holds after the exchange.
                return new string[] { result, service.SessionId };
            }
            finally
            {
                service.Disconnect();
            }
        }

        public static Ext.Net.Icon GetIcon(string data)
        {
            return Ext.Net.Icon.Information;
        }
    }
}
