/*
 * Wraps the Ext.Net combo box as an IComponent whose list, selection and server value come from
 * the server. The constructor applies the base properties, fixes local querying with forced
 * selection, and fills the list from the properties array through UpdateItems. Populate selects a
 * value, adding it to the list when it is missing, and Revert uses Populate to go back to
 * ServerValue. ServerValue is kept in the control's State along with the other settings.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using TalreFen.Core.Classes;
using TalreFen.Core.Enums;
using TalreFen.Core.Interfaces;
using ZALLAFEN.Core.Engine.Utilities;
using IComponent = TalreFen.Core.Interfaces.IComponent;

namespace TalreFen.Core.Components.Server {
	public class ComboBox 
		: Ext.Net.ComboBox,
		   IComponent {

		/// <summary>
		/// properties[11] holds the items, properties[12] an optional selected value and
		/// properties[14] an optional maximum count. An empty properties[11] leaves the list empty.
		/// A non-numeric properties[14] throws from the constructor, while any exception inside
		/// UpdateItems is caught and ignored.
		/// </summary>
		public ComboBox(string[] properties, string [] addProps) {
			Functions.BuildBaseComponent(this, properties, addProps);
			ForceSelection = true;
			TypeAhead = true;
			QueryMode = Ext.Net.DataLoadMode.Local;
			TriggerAction = Ext.Net.TriggerAction.All;
			if (properties[11].Equals(string.Empty))
				return;

			string selectEntry = null;
			int maxItems = -1;
			if (!properties[12].Equals(string.Empty))
				selectEntry = properties[12];

			if (!properties[14].Equals(string.Empty))
				maxItems = Convert.ToInt32(properties[14]);
			try {
				UpdateItems(selectEntry, Language.FormulateArray(properties[11], Functions.SB), maxItems);
			}catch {
			}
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
		DefaultValue(FocusNotify.Notify_OnChange),
		Description("Type that Dictates what kind of server Communications is Required when the Field is Gained Focus")]
		public FocusNotify FocusType {
			// Stored in State as an integer under the OnFocus key, with Notify_OnChange used when
			// none is set. BlurType works the same way under OnBlur.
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
		/// Returns the value of the selected item, not its text, or an empty string when nothing is
		/// selected.
		/// </summary>
		public string GetValue() {
			var item = SelectedItem;
			if (item == null)
				return string.Empty;

			return item.Value;
		}

		public string SelectValue() {
			return null;
		}

		/// <summary>
		/// "clear" empties the list and the selection, and an empty value changes nothing. Any
		/// other value is selected, after being added with the same text and value if no item
		/// already has it. ServerValue is updated only when updateServer is true.
		/// </summary>
		public string Populate(string[] data, bool updateServer) {
			if (data[1].Equals("clear")) {
				Items.Clear();
				Select(-1);
				if (updateServer)
					ServerValue = string.Empty;

				return null;
			}

			if (data[1].Equals(string.Empty)) {
				return null;
			}

			var lookup = Items.FirstOrDefault(m => m.Value == data[1]);
			if (lookup == null) {
				// Create the Value
				Items.Add(new Ext.Net.ListItem(data[1], data[1]));
			}

			SetValue(data[1]);

			if (updateServer)
				ServerValue = GetValue();

			return null;
		}

		/// <summary>
		/// Example: with ServerValue "B" and "A" selected, Populate selects "B" without touching
		/// ServerValue, and the call returns false. It returns true when the two already match.
		/// </summary>
		public bool Revert() {
			if (GetValue() == null)
				return true;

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
		/// Each entry is split at the first Functions.NC into text before it and value after it, or
		/// used as both when it has none. Example: three entries with maxCount 2 give two items.
		/// With no selected value the first item's value is chosen, and Populate with updateServer
		/// true makes it the ServerValue.
		/// </summary>
		public void UpdateItems(string selectedValue, string[] items, int maxCount) {
			Items.Clear();
			foreach (string item in items) {
				// A maximum count (-1 when none is set) stops the list there
				if (maxCount >= 0 && Items.Count >= maxCount)
					break;
				var attrib = item.IndexOf(Functions.NC);
				if (attrib == -1) {
					Items.Add(new Ext.Net.ListItem(item, item));
					continue;
				}
				Items.Add(new Ext.Net.ListItem(item.Substring(0, attrib), item.Substring(attrib + 1)));
			}
			if (selectedValue == null && Items.Count > 0) {
				selectedValue = Items[0].Value;
			}
			Populate(new[] { string.Empty, selectedValue }, true);
		}

		/// <summary>
		/// Adds this component's settings from Functions.BuildConfigOptions to the base options.
		/// </summary>
		public override Ext.Net.ConfigOptionsCollection ConfigOptions {
			get {
				var config = base.ConfigOptions;
				Functions.BuildConfigOptions(config, this);
				return config;
			}
		}
	}
}
