/*
 * Builds a server-side toolbar button from two string arrays of screen-load properties and
 * implements the project's IComponent contract. The constructor reads the caption, identifier,
 * enablement, tooltip, font and icon from fixed array positions. The interface properties keep
 * their values in the control's State bag. A button holds no value, so most IComponent methods do
 * nothing: the getters return empty or null, Revert reports false, and only Populate changes
 * anything, the caption.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Web.UI;

using Ext.Net;

using TalreFen.Core.Enums;
using TalreFen.Core.Interfaces;
using TalreFen.Core.Classes;
using ZALLAFEN.Core.Engine.Utilities;
using IComponent = TalreFen.Core.Interfaces.IComponent;

namespace TalreFen.Core.Components.Server
{
	public class Button : Ext.Net.Button, IComponent
	{
		public Button(string [] properties, string [] addProps)
		{
			// properties[5] gives at most two parts. The first is always the caption. The second,
			// when not blank, becomes both CommandName and ID; otherwise the caption also serves
			// as the ID.
			string [] subs = properties[5].FormulateArray('&', 2);
			if(!string.IsNullOrWhiteSpace(subs[1]))
			{
				CommandName = subs[1];
				ID = subs[1];
			}
			else
				ID = subs[0];
			
			Text = subs[0];
			// The button stays enabled unless the Disabled slot holds exactly "1".
			ToggleEnablement(!addProps[(int)ScreenLoadAdd.Disabled].Equals("1"));
			
			if(!properties[(int)ScreenLoadBar.Tooltip].Equals(string.Empty))
				ToolTips.Add(Functions.BuildToolTip(properties[(int)ScreenLoadBar.Tooltip]));
				
			string fontCss = Functions.CalcFontCss(properties[(int)ScreenLoadBar.ComponentFont], addProps[(int)ScreenLoadAdd.AsLabel].Equals("1"));
			
			if(!string.IsNullOrEmpty(fontCss))
				StyleSpec += fontCss;
				
			// Slot 15 picks the icon: "1" gives Find and "2" gives Table. An empty value, "0" or
			// any other value leaves the icon unset.
			if(!addProps[15].Equals(string.Empty) && !addProps[15].Equals("0"))
			{
				if(addProps[15].Equals("1"))
					Icon = Icon.Find;
					
				if(addProps[15].Equals("2"))
					Icon = Icon.Table;
			}
			
			// These replace the Notify_OnChange default declared on BlurType, so a button's blur
			// type is Notify_Always.
			FocusType = FocusNotify.Notify_OnChange;
			BlurType = BlurNotify.Notify_Always;
		}
		
		#region IComponent Specific

		[MetaAttribute()]
		[Description("The Current UV Server Value for this Object")]
		[DefaultValue("")]
		public string ServerValue
		{
			get { return State.Get<string>("ServerValue", string.Empty); }
			set { State.Set("ServerValue", value); }
		}
	
		[Description("The Server Identifier")]
		public string ServerId
        {
			get { return ID; }
			set { ID = value; }
		}
		
		[DefaultValue(false)]
        [MetaAttribute()]
        [Description("Return if this Component is First Focusable")]
        public bool FirstFocusable
        {
        	// This always reads false, and the setter stores false whatever is assigned, so a
        	// button is never reported as first focusable.
        	get { return false; }
         	set { State.Set("FirstFocusable", false); }
        }
        
        [Description("The Toolbar Options for the Object")]
		[MetaAttribute()]
        [DefaultValue(null)]
        public List<string> BarOptions
        {
        	get { return State.Get<List<string>>("BarOptions", null); }
         	set { State.Set("BarOptions", value); }
        }
    
        [MetaAttribute()]
        [Description("Type that Dictates what kind of server Communications is Required when the Field is Gained Focus")]
        [DefaultValue(FocusNotify.Notify_OnChange)]
        public FocusNotify FocusType
        {
        	// The value is stored as an int under "OnFocus" and converted back to the enum, with
        	// Notify_OnChange as the default when unset.
        	get { return Language.GetEnum<FocusNotify>(State.Get<int>("OnFocus", Language.GetEnumInt<FocusNotify>(FocusNotify.Notify_OnChange))); }
        	set { State.Set("OnFocus", Language.GetEnumInt<FocusNotify>(value)); }
        }
        
        [Description("Type that Dictates what kind of server Communications is Required when the Field is Lost Focus")]
		[MetaAttribute()]
		[DefaultValue(BlurNotify.Notify_OnChange)]
		public BlurNotify BlurType
		{
			get { return Language.GetEnum<BlurNotify>(State.Get<int>("OnBlur", Language.GetEnumInt<BlurNotify>(BlurNotify.Notify_OnChange))); }
			set { State.Set("OnBlur", Language.GetEnumInt<BlurNotify>(value)); }
		}
		
		public string GetValue()
		{
			return string.Empty;
		}
		
		public string SelectValue()
		{
			return null;
		}
		
		public string Populate(string [] data, bool updateServer)
		{
			// Only data[1] is used, and it replaces the caption. updateServer is ignored, and
			// ServerValue is never touched here.
			Text = data[1];
			return null;
		}
		
		public bool Revert()
		{
			return false;
		}
		
		public void ToggleEnablement(bool value)
		{
			Enabled = value;
		}
		
		public void ToggleView(bool value)
		{
			Visible = value;
		}
		
		public string GetFocusString()
		{
			return ServerInstruction.GetCurrentFocusString(this);
		}

		public string GetDefaultString()
		{
			return null;
		}

		public void ChangeStyle(bool value)
		{
		}

		#endregion

		public override ConfigOptionsCollection ConfigOptions
		{
			get
			{
				// The base options are returned unchanged; TextBox, by contrast, adds its own
				// entries here.
				return base.ConfigOptions;
			}
		}
	}
}
