using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text.RegularExpressions;

using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

using Ext.Net;
using Ext.Net.Utilities;

using ZALLAFEN.Core.Engine.Utilities;
using ZALLAFEN.Core.Engine.Interfaces;
using TalreFen.Core.Interfaces;
using TalreFen.Core.Classes;
using TalreFen.Core.Enums;

namespace TalreFen.Core.Components.Server
{
    /// <summary>
    /// TalreFen Object that represents a UV Field, but is loaded a Label
    /// </summary>
    public class Label : Ext.Net.Label, TalreFen.Core.Interfaces.IComponent
    {
        #region Instance
        /// <summary>
        /// Expects properties to hold at least 9 entries and addProps at least 11; shorter arrays
        /// throw IndexOutOfRangeException before any property is set.
        /// </summary>
        public Label(string[] properties, string[] addProps) : base()
        {
            #region Client Properites
            // Splits the caption field on '&' into three tokens: caption text, icon name and ID.
            // Index 2 is read below without a length check, so FormulateArray must return at least
            // three entries.
            String[] fieldValues = Language.FormulateArray(properties[5], '&', 3);

            // Check if the First Token is an Icon
            if (!String.IsNullOrWhiteSpace(fieldValues[1]))
            {
                // An icon takes the place of the caption, so a label with an icon shows no text.
                base.Icon = Functions.GetIcon(fieldValues[1]);
            }
            // Fall to Text
            else
            {
                // Set the Text of the Label to the Initial Caption Value
                base.Text = fieldValues[0];
            }

            // Set the Third Token as an ID Property
            if (!fieldValues[2].Equals(string.Empty))
            {
                // An explicit ID from the third token always wins over the generated one.
                this.ID = fieldValues[2];
            }
            else
            {
                // The caption text becomes part of the generated ID, each character that an ID can't hold
                // turned into '_', so two labels with the same caption and no explicit ID get the same ID.
                // An empty caption gives just "lbl_".
                this.ID = "lbl_" + Regex.Replace(fieldValues[0], "\\W", "_");
            }

            // Get the Font Css
            String fCss = Functions.CalcFontCss(properties[(int)ScreenLoadBar.ComponentFont], addProps[(int)ScreenLoadAdd.AsLabel].Equals("1"));

            // The font CSS is appended to StyleSpec, not assigned, so any style already present is
            // kept.
            if (!String.IsNullOrEmpty(fCss))
            {
                // Font CSS is appended before alignment CSS, so alignment comes later in the style
                // string.
                this.StyleSpec += fCss;
            }

            // Get the Alignment
            String alCss = Functions.CalcAlignmentCss(addProps[(int)ScreenLoadAdd.Alignment]);

            // Empty alignment results are skipped, so a missing setting adds nothing to the style.
            if (!String.IsNullOrEmpty(alCss))
            {
                this.StyleSpec += alCss;
            }
            #endregion
        }
        #endregion

        #region Properties

        /// <summary>
        /// The current UV Server Cache (Previous) Value
        /// </summary>
        [Description("The Current UV Server Value for this Object")]
        [DefaultValue("")]
        [Meta]
        public String ServerValue
        {
            get
            {
                // Returns an empty string, never null, when nothing has been stored.
                return State.Get<String>("ServerValue", string.Empty);
            }
            set
            {
                State.Set("ServerValue", value);
            }
        }

        /// <summary>
        /// The Server Identifier
        /// </summary>
        [Description("The Server Identifier")]
        public String ServerId
        {
            get
            {
                // Aliases the control ID, so changing ServerId also changes the ID that ASP.NET
                // and the client script use.
                return ID;
            }
            set
            {
                ID = value;
            }
        }

        /// <summary>
        /// Return if this Component is First Focusable
        /// </summary>
        [DefaultValue(false)]
        [Meta]
        [Description("Return if this Component is First Focusable")]
        public bool FirstFocusable
        {
            get
            {
                // A label can never take first focus. The getter ignores stored state and the
                // setter always stores false.
                return false;
            }
            set
            {
                State.Set("FirstFocusable", false);
            }
        }

        /// <summary>
        /// The Toolbar Options for the Current Component
        /// </summary>
        [Description("The Toolbar Options for the Object")]
        [DefaultValue(null)]
        [Meta]
        public List<String> BarOptions
        {
            get
            {
                // Returns null when no options have been set, so callers must check before
                // iterating.
                return State.Get<List<String>>("BarOptions",null);
            }
            set
            {
                State.Set("BarOptions", value);
            }
        }

        /// <summary>
        /// Return the Type of Dictation used when Gaining Focus
        /// </summary>
        [Description("Type that Dictates what kind of server Communications is Required when the Field is Gained Focus")]
        [DefaultValue(FocusNotify.Notify_OnChange)]
        [Meta]
        public FocusNotify FocusType
        {
            get
            {
                // Stored as an int under "OnFocus". The default is the int of Notify_OnChange,
                // which is 0 for FocusNotify.
                return Language.GetEnum<FocusNotify>(State.Get<int>("OnFocus", Language.GetEnumInt<FocusNotify>(FocusNotify.Notify_OnChange)));
            }
            set
            {
                State.Set("OnFocus", Language.GetEnumInt<FocusNotify>(value));
            }
        }

        /// <summary>
        /// Return the Type of Dictation used when Losing Focus
        /// </summary>
        [Description("Type that Dictates what kind of server Communications is Required when the Field is Lost Focus")]
        [DefaultValue(BlurNotify.Notify_OnChange)]
        [Meta]
        public BlurNotify BlurType
        {
            get
            {
                // Stored under "OnBlur". The default Notify_OnChange is 1 here, not 0 as in
                // FocusNotify, so the stored ints of the two enums do not line up.
                return Language.GetEnum<BlurNotify>(State.Get<int>("OnBlur", Language.GetEnumInt<BlurNotify>(BlurNotify.Notify_OnChange)));
            }
            set
            {
                State.Set("OnBlur", Language.GetEnumInt<BlurNotify>(value));
            }
        }
        #endregion

        #region Applicational Method(s)

        // Get the Current Value
        public String GetValue()
        {
            // A label holds no editable value, so it always reports an empty string.
            return string.Empty;
        }

        // Return a UV Flavoured Export now
        public String SelectValue()
        {
            // Returns null so that this label adds nothing to the export.
            return null;
        }

        // Set a new Value for this Object
        public String Populate(String[] data, Boolean updateServer)
        {
            // Only the second element is shown. The array needs at least two entries. updateServer
            // is ignored and ServerValue is left unchanged.
            Text = data[1];
            return null;
        }

        // Revert Data back to the previous Value
        public bool Revert()
        {
            // There is never a cached value to restore, so this always reports that nothing was
            // reverted.
            return false;
        }

        // Toggle the Label's Enablement Setting
        public void ToggleEnablement(bool value)
        {
            Enabled = value;
        }

        // Toggle the Label's Visibility
        public void ToggleView(bool value)
        {
            Visible = value;
        }
        
        // Generic Get Focus String
        public String GetFocusString()
        {
            return ServerInstruction.GetCurrentFocusString(this);
        }

        // Get a Default Value
        public String GetDefaultString()
        {
            // There is no default value, so this always returns null.
            return null;
        }

        // Change its Style
        public void ChangeStyle(bool value)
        {
            // Style changes have no effect on a label.
            return;
        }
        #endregion

        #region Overwritable Methods
        public override ConfigOptionsCollection ConfigOptions
        {
            get
            {
                // Overridden without any change to the base options.
                return base.ConfigOptions;
            }
        }
        #endregion
    }
}
