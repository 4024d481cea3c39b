/*
 * A value/description pair for list controls. ToString returns Description, so a control that
 * shows items by ToString displays the description, while Value holds the key. The static
 * BuildList overloads turn a dictionary, a string array or an enum type into lists of items. For
 * arrays, the same text serves as both value and description.
 */
namespace ZALLAFEN.Core.Engine.UI
{
    using System;
    using System.Collections.Generic;

    public class ComboBoxItem
    {
        public ComboBoxItem(String dispValue, String dispDesc)
        {
            this.Value = dispValue;
            this.Description = dispDesc;
        }

        // For example of version that uses "Enum"
        public ComboBoxItem(Int32 dispValue, String dispDesc)
        {
            this.Value = Convert.ToString(dispValue);
            this.Description = dispDesc;
        }

        public override string ToString()
        {
            return this.Description;
        }

        public String Value { get; set; }
        public String Description { get; set; }

        public static List<ComboBoxItem> BuildList(Dictionary<String, String> list)
        {
            var l = new List<ComboBoxItem>();

            foreach (var i in list)
            {
                l.Add(new ComboBoxItem(i.Key, i.Value));
            }

            return l;
        }

        public static List<ComboBoxItem> BuildList<T>()
        {
            var l = new List<ComboBoxItem>();
            var values = Enum.GetValues(typeof(T));

            foreach (var i in values)
            {
                // Each enum member becomes its underlying number as text and its name with
                // underscores turned to spaces. For example, a member Past_Due = 3 gives Value "3"
                // and Description "Past Due". Enum.GetValues throws if T is not an enum.
                l.Add(new ComboBoxItem(Convert.ToInt32(i), Enum.GetName(typeof(T), i).Replace("_", " ")));
            }

            return l;
        }

        public static List<ComboBoxItem> BuildList(String[] list)
        {
            var l = new List<ComboBoxItem>();

            foreach (var i in list)
            {
                l.Add(new ComboBoxItem(i, i));
            }

            return l;
        }

    }
}
