/*
 * Wraps the Ext.Net grid panel as an IComponent, with its settings held in the control's State
 * like the other server components. Its grid settings, GridRowLock and RefreshRow, reach the
 * client in two ways. ConfigOptions writes them into the rendered config, and SetGridRowLock and
 * SetRefreshRow send a script that changes them on a grid already on the client. GetValue and
 * Populate return fixed results, so Revert depends only on ServerValue.
 */
using System.Collections.Generic;
using System.ComponentModel;
using TalreFen.Core.Classes;
using TalreFen.Core.Enums;
using TalreFen.Core.Interfaces;
using ZALLAFEN.Core.Engine.Utilities;
using IComponent = TalreFen.Core.Interfaces.IComponent;

namespace TalreFen.Core.Components.Server {

	public class Grid 
		: Ext.Net.GridPanel,
		   IComponent {

		public Grid(string[] properties, string[] addProps) {
			Functions.BuildBaseComponent(this, properties, addProps);
		}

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
		DefaultValue(false),
		Description("Return if this Text Box allows PreSelect")]
		public bool PreSelect {
			get {
				return State.Get("PreSelect", false);
			}
			set {
				State.Set("PreSelect", value);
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
			get {
				return Language.GetEnum<FocusNotify>(State.Get("OnFocus", Language.GetEnumInt<FocusNotify>(FocusNotify.Notify_OnChange)));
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
				return Language.GetEnum<BlurNotify>(State.Get("OnBlur", Language.GetEnumInt<BlurNotify>(BlurNotify.Notify_OnChange)));
			}
			set {
				State.Set("OnBlur", Language.GetEnumInt<BlurNotify>(value));
			}
		}

		#region IComponent Functions
		public string GetValue() {
			return string.Empty;
		}

		public string SelectValue() {
			return null;
		}

		public string Populate(string[] data, bool updateServer) {
			return null;
		}

		/// <summary>
		/// GetValue always gives an empty string here, so Revert returns true only when ServerValue
		/// is empty. Otherwise it calls Populate with ServerValue and returns false.
		/// </summary>
		public bool Revert() {
			if (!GetValue().Equals(ServerValue)) {
				string[] populate = new[] { string.Empty, ServerValue, "false" };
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
			return null;
		}

		public string GetDefaultString() {
			return null;
		}
		#endregion

		public void ChangeStyle(bool value) {
		}

		#region Grid Specific Functions

		[Description("Indicator Whether Grid Row Lock is Applicable on this Grid - Used for Key Movements")]
		[Ext.Net.Meta]
		[DefaultValue(false)]
		public bool GridRowLock {
			get {
				return State.Get("GridRowLock", false);
			}
			set {
				State.Set("GridRowLock", value);
			}
		}

		[Ext.Net.Meta]
		[DefaultValue( -1)]
		[Description("The Row Index at which a Server Refresh Request is sent for More Data -1 meaning don't send")]
		public int RefreshRow {
			get {
				return State.Get("RefreshRow", -1);
			}
			set {
				State.Set("RefreshRow", value);
			}
		}

		public void DeleteDataRows(string[] data) {

		}

		public void InsertDataRows(string[] data) {

		}

		public void PopulateGrid(string[] data, bool updateServerValue) {

		}

		public void InsertRows(string[] data, bool serverRequest) {

		}

		public void DeleteRows(string[] data, bool serverRequest) {

		}

		public void UpdateCellStyle(string[] data) {

		}

		/// <summary>
		/// Setting the property alone only changes the server State, so the script also assigns
		/// gridRowLock on the client object named by ClientID. The value is written as lowercase
		/// true or false because bool.ToString gives True or False, which script would not read as
		/// a boolean.
		/// </summary>
		public void SetGridRowLock(bool value) {
			this.GridRowLock = value;
			var js = "{0}.gridRowLock = {1};";
			AddScript(js, ClientID, value ? "true" : "false");
		}

		public void SetNextEditPoint(int column, int row) {

		}

		/// <summary>
		/// Example: a value of 50 sends "&lt;ClientID&gt;.refreshRow = 50;", and -1 is sent the
		/// same way.
		/// </summary>
		public void SetRefreshRow(int value) {
			this.RefreshRow = value;
			var js = "{0}.refreshRow = {1};";
			AddScript(js, ClientID, value);
		}

		public void UpdateRowStyle(string[] data) {

		}

		public void UpdateColumnKeys(string[] data) {

		}

		public void UpdateRowKeys(string[] data) {

		}

		public void UpdateColumnStyle(string[] data) {

		}

		public string GetNextFocusString() {
			return string.Empty;
		}
		#endregion

		/// <summary>
		/// Adds the shared component options from Functions.BuildConfigOptions, then gridRowLock
		/// and refreshRow from State, so a newly rendered grid starts with the server values.
		/// </summary>
		public override Ext.Net.ConfigOptionsCollection ConfigOptions {
			get {
				var config = base.ConfigOptions;
				Functions.BuildConfigOptions(config, this);
				config.Add("gridRowLock", new Ext.Net.ConfigOption("gridRowLock", null, false, GridRowLock));
				config.Add("refreshRow", new Ext.Net.ConfigOption("refreshRow", null, true, RefreshRow));
				return config;
			}
		}
	}
}
