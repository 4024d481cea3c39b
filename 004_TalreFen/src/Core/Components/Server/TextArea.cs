/*
 * Wraps the Ext.Net text area as an IComponent, with its settings held in the control's State.
 * Newlines travel to and from the server as 'ù': GetValue and the stored ServerValue use 'ù', and
 * Populate turns 'ù' back into newlines before it sets the text. Because both sides use 'ù',
 * Revert can compare them directly.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using TalreFen.Core.Classes;
using TalreFen.Core.Enums;
using TalreFen.Core.Interfaces;
using ZALLAFEN.Core.Engine.Utilities;
using IComponent = TalreFen.Core.Interfaces.IComponent;

namespace TalreFen.Core.Components.Server {

	public class TextArea 
		: Ext.Net.TextArea,
		  IComponent {
		
		/// <summary>
		/// properties[3] and properties[4] set the columns and rows and must be whole numbers.
		/// Adding EXPORT needs BuildBaseComponent to have stored a BarOptions list, since the
		/// getter gives null otherwise.
		/// </summary>
		public TextArea(string[] properties, string [] addProps) {
			Functions.BuildBaseComponent(this, properties, addProps);
			Cols = Convert.ToInt32(properties[3]);
			Rows = Convert.ToInt32(properties[4]);
			BarOptions.Add("EXPORT");
		}

		#region IComponent properties
		[Ext.Net.Meta,
		DefaultValue(""), 
		Description("The Current UV Server Value for this Object")]
		public string ServerValue {
			get {
				return State.Get<string>("ServerValue", string.Empty);
			}
			set {
				State.Set("ServerValue", value);
			}
		}

		[Description("The Server Identifier")]
		public string ServerId {
			get {
				return ID;
			}
			set {
				ID = value;
			}
		}

		[Ext.Net.Meta,
		DefaultValue(true),
		Description("Return if this Component is First Focusable")]
		public bool FirstFocusable {
			get {
				return State.Get("FirstFocusable", false);
			}
			set {
				State.Set("FirstFocusable", value);
			}
		}

		[Ext.Net.Meta,
		DefaultValue(null),
		Description("The Toolbar Options for the Object")]
		public List<string> BarOptions {
			get {
				return State.Get<List<string>>("BarOptions", null);
			}
			set {
				State.Set("BarOptions", value);
			}
		}
		
		[Ext.Net.Meta,
		Description("Type that Dictates what kind of server Communications is Required when the Field is Gained Focus"), 
		DefaultValue(FocusNotify.Notify_OnChange)]
		public FocusNotify FocusType {
			get {
				return Language.GetEnum<FocusNotify>(State.Get("OnFocus", 
					Language.GetEnumInt<FocusNotify>(FocusNotify.Notify_OnChange)));
			}
			set {
				State.Set("OnFocus", Language.GetEnumInt<FocusNotify>(value));
			}
		}

		[Ext.Net.Meta,
		DefaultValue(BlurNotify.Notify_OnChange),
		Description("Type that Dictates what kind of server Communications is Required when the Field is Lost Focus")]
		public BlurNotify BlurType {
			get {
				return Language.GetEnum<BlurNotify>(State.Get("OnBlur", 
					Language.GetEnumInt<BlurNotify>(BlurNotify.Notify_OnChange)));
			}
			set {
				State.Set("OnBlur", Language.GetEnumInt<BlurNotify>(value));
			}
		}
		#endregion

		#region IComponent Functions
		/// <summary>
		/// A null Value becomes an empty string through Convert.ToString.
		/// </summary>
		public string GetValue() {
			return Convert.ToString(Value).Replace('\n', 'ù');
		}

		public string SelectValue() {
			return null;
		}

		/// <summary>
		/// A third field of "true" appends instead of replacing, and bool.Parse throws on text
		/// other than true or false. Example: with Value "ab" and data {"", "cùd", "true"}, the
		/// text becomes "ab", "c", a newline and "d". Revert passes "false", so it always replaces.
		/// </summary>
		public string Populate(string[] data, bool updateServer) {
			if (data[1].Equals("clear")) {
				Value = string.Empty;
				if (updateServer)
					ServerValue = string.Empty;

				return null;
			}

			var newValue = data[1].Replace('ù', '\n');

			if (data.Length > 2 && bool.Parse(data[2])) {
				Value += newValue;
			} else {
				Value = newValue;
			}

			if (updateServer)
				SetServerValue(Convert.ToString(Value));

			return null;
		}

		public bool Revert() {
			if (!GetValue().Equals(ServerValue)) {
				string[] populate = new[] {string.Empty, ServerValue, "false"};
				Populate(populate, false);
				return false;
			}
			return true;
		}

		public void ToggleEnablement(bool value) {
			Enabled = value;
		}

		public void ToggleView(bool value) {
			Visible = value;
		}

		public string GetFocusString() {
			return ServerInstruction.GetCurrentFocusString(this);
		}

		public string GetDefaultString() {
			return ServerInstruction.GetDefaultString(this);
		}
		#endregion

		public void ChangeStyle(bool value) {
			Functions.ChangeStyle(this, value);
		}

		/// <summary>
		/// Stores newlines as 'ù' so that ServerValue matches what GetValue returns.
		/// </summary>
		private void SetServerValue(string value) {
			ServerValue = value.Replace('\n', 'ù');
		}

		public override Ext.Net.ConfigOptionsCollection ConfigOptions {
			get {
				var config = base.ConfigOptions;
				Functions.BuildConfigOptions(config, this);
				return config;
			}
		}
	}
}
