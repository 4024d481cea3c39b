using System;
using System.Collections.Generic;

using Ext.Net;

using TalreFen.Core.Enums;
using TalreFen.Core.Classes;

namespace TalreFen.Core.Interfaces
{
    /// <summary>
    /// Every server field control implements this. A control with no editable value, such as a
    /// label, still implements every member and returns empty or null values.
    /// </summary>
    public interface IComponent
    {
        /// <summary>
        /// The Current UV Server Value. For Compare Purposes & Optimisation.
        /// </summary>
        String ServerValue { get; set; }

        /// <summary>
        /// Specialised Drill Options (Which will be added to the Options Menu
        /// </summary>
        List<String> BarOptions { get; set; }

        /// <summary>
        /// The UVnasty Server Type of Focus Notification
        /// </summary>
        FocusNotify FocusType { get;set; }

        /// <summary>
        /// The UVnasty Server Type of Blur Notification
        /// </summary>
        BlurNotify BlurType { get;set; }

        /// <summary>
        /// Returns or Sets (Server-side Purposes) if this is the First Focusable Field
        /// </summary>
        Boolean FirstFocusable { get; set; }

        /// <summary>
        /// The Server Identifier (for Realtime Updates and Cross Referencing)
        /// </summary>
        String ServerId { get; set;}

        /// <summary>
        /// From the Component, Get the Current Value
        /// </summary>
        /// <returns></returns>
        String GetValue();

        /// <summary>
        /// Return a UV Flavoured Export String for this Object
        /// </summary>
        /// <returns></returns>
        String SelectValue();

        /// <summary>
        /// Populate with a Series of Values
        /// </summary>
        /// <param name="data">Field Values</param>
        /// <param name="updateServerValue">Update Cache to Server (Yes/No)</param>
        String Populate(String[] data, Boolean updateServerValue);

        /// <summary>
        /// Revert Data back to the Value Cached On Create. Used for Abort.
        /// </summary>
        Boolean Revert();

        /// <summary>
        /// Toggle the Field's Visiblity
        /// </summary>
        /// <param name="value"></param>
        void ToggleView(Boolean value);

        /// <summary>
        /// Toggle the Field's Enablement
        /// </summary>
        /// <param name="value"></param>
        void ToggleEnablement(Boolean value);

        /// <summary>
        /// Get the Focus String
        /// </summary>
        /// <returns></returns>
        String GetFocusString();

        /// <summary>
        /// Get the Default Value
        /// </summary>
        /// <returns></returns>
        String GetDefaultString();

        /// <summary>
        /// Change its Style
        /// </summary>
        /// <param name="value"></param>
        void ChangeStyle(Boolean value);
    }
}
