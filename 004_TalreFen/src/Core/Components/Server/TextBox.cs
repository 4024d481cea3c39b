/*
 * Implements a server-side text field for the IComponent contract, built from the same screen-load
 * arrays as the other components. Populate sets or appends the displayed value and can copy it
 * into ServerValue. Revert compares the shown text with that saved ServerValue and repopulates
 * from it when the two differ. Settings live in the control's State bag, and PreSelect is also
 * passed on through ConfigOptions.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using Ext.Net;

using TalreFen.Core.Interfaces;
using TalreFen.Core.Enums;
using TalreFen.Core.Classes;
using ZALLAFEN.Core.Engine.Utilities;
using IComponent = TalreFen.Core.Interfaces.IComponent;

namespace TalreFen.Core.Components.Server
{
	public class TextBox : TextField, IComponent
	{
		public TextBox(string[] properties, string[] addProps)
		{
			Functions.BuildBaseComponent(this, properties, addProps);
			// Pre-selection is on unless slot 22 holds exactly "1".
			PreSelect = !addProps[22].Equals("1");
			// This style is appended after whatever StyleSpec the base builder already set.
			StyleSpec += "text-align:left";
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

		[Description("Return if this Text Box allows PreSelect")]
		[DefaultValue(false)]
		[MetaAttribute()]
		public bool PreSelect
		{
			get { return State.Get<bool>("PreSelect", false); }
			set { State.Set("PreSelect", value); }
		}
		
		[DefaultValue(true)]
        [MetaAttribute()]
        [Description("Return if this Component is First Focusable")]
        public bool FirstFocusable
        {
        	get { return State.Get<bool>("FirstFocusable", false); }
         	set { State.Set("FirstFocusable", value); }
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
			return Convert.ToString(Text);
		}
				
		public string SelectValue()
		{
			// With PreSelect on, the text is selected on the server and no script is returned.
			// Otherwise a script is returned; for example, ClientID "txt1" yields
			// "txt1.scrollToEnd();".
			if(PreSelect)
			{
				SelectText();
				return null;
			}
			else
				return ClientID + ".scrollToEnd();";
		}
		
		public string Populate(string [] data, bool updateServer)
		{
			// data[1] holds the value, and "clear" empties the field, returning before the later
			// ServerValue copy. A third element that parses as true makes the value append: Value
			// "ab" with {"", "c", "true"} gives "abc". bool.Parse throws on any text other than
			// true or false.
			if(data[1].Equals("clear"))
			{
				Value = string.Empty;
				if(updateServer)
					ServerValue = string.Empty;
					
				return null;
			}
			else if(data.Length > 2 && bool.Parse(data[2]))
				Value += data[1];
			else
				Value = data[1];
				
			if(updateServer)
				ServerValue = Convert.ToString(Value);
				
			return null;
		}
		
		/// <summary>
		/// Returns true when the text already matches ServerValue. Otherwise it restores
		/// ServerValue into the field without updating the server and returns false.
		/// </summary>
		public bool Revert()
		{
			if(!GetValue().Equals(ServerValue))
			{
				// The third element "false" makes Populate replace the text rather than append to
				// it.
				string [] data = new string[] { string.Empty, ServerValue, "false"};
				Populate(data, false);
				return false;
			}
			
			return true;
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
			return ServerInstruction.GetDefaultString(this);
		}

		public void ChangeStyle(bool value)
		{
			Functions.ChangeStyle(this, value);
		}

		#endregion
		
		public override ConfigOptionsCollection ConfigOptions
		{
			get
			{
				ConfigOptionsCollection config = base.ConfigOptions;
				Functions.BuildConfigOptions(config, this);
				// Adds preSelect to the control's config options, next to the entries that
				// Functions.BuildConfigOptions supplies.
				config.Add("preSelect", new ConfigOption("preSelect", null, false, PreSelect));
				return config;
			}
		}
	}
}
