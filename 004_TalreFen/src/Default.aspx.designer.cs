namespace TalreFen
{
	public partial class Default
	{
		protected global::System.Web.UI.HtmlControls.HtmlForm Form1;
		protected global::Ext.Net.ResourceManager ResourceManager1;
		protected global::Ext.Net.Viewport pnlView;
		protected global::Ext.Net.Window LoginWindow;
		protected global::Ext.Net.TextField txtUsername;
		protected global::Ext.Net.TextField txtPassword;
		protected global::Ext.Net.TextField txtHost;
		protected global::Ext.Net.ComboBox cmbServerType;
		protected global::Ext.Net.Button btnLogin;
	}
}
