// Stand-in for Ext.NET: writes the values that the stand-in hands to the browser as JavaScript literals.
using System;
using System.Collections;
using System.Globalization;
using System.Text;

namespace Ext.Net.Utilities
{
    public static class JSON
    {
        public static string Serialize(object value)
        {
            if (value == null)
            {
                return "null";
            }
            if (value is JFunction)
            {
                return string.IsNullOrEmpty(((JFunction)value).Fn) ? "null" : ((JFunction)value).Fn;
            }
            if (value is bool)
            {
                return (bool)value ? "true" : "false";
            }
            if (value is string || value is Enum)
            {
                return Quote(value.ToString());
            }
            if (value is IDictionary)
            {
                StringBuilder obj = new StringBuilder("{");
                foreach (DictionaryEntry entry in (IDictionary)value)
                {
                    obj.Append(obj.Length > 1 ? "," : string.Empty).Append(Quote(entry.Key.ToString())).Append(':').Append(Serialize(entry.Value));
                }
                return obj.Append('}').ToString();
            }
            // Any value that is not null, JFunction, bool, string, enum or dictionary is written
            // with Convert.ToString, so lists and other objects do not become JSON arrays or
            // objects as they do in Ext.NET's serializer.
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        public static string Quote(string text)
        {
            StringBuilder quoted = new StringBuilder("\"");
            foreach (char c in text)
            {
                if (c == '"' || c == '\\' || c < ' ' || c == '<' || c > 126)
                {
                    quoted.AppendFormat("\\u{0:x4}", (int)c);
                }
                else
                {
                    quoted.Append(c);
                }
            }
            return quoted.Append('"').ToString();
        }
    }
}
