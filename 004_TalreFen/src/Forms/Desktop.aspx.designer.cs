namespace TalreFen.Forms
{
    public partial class Desktop
    {
        protected global::System.Web.UI.HtmlControls.HtmlHead Head1;

        protected global::System.Web.UI.HtmlControls.HtmlForm form1;

        protected global::Ext.Net.Viewport pnlView;

        protected global::Ext.Net.Panel pnlWorkspace;

        protected global::Ext.Net.Toolbar Toolbar;

        protected global::Ext.Net.Button btnSettings;

        protected global::Ext.Net.ToolbarSeparator ToolbarSeparator4;

        protected global::Ext.Net.Button btnLogoff;

        protected global::Ext.Net.Toolbar Workbar;

        protected global::Ext.Net.StatusBar StatusBar;

        protected global::Ext.Net.ToolbarFill ToolbarFill1;

        protected global::Ext.Net.ToolbarTextItem tItemUser;

        protected global::Ext.Net.ToolbarSeparator ToolbarSeparator2;

        protected global::Ext.Net.ToolbarTextItem tItemAccount;

        protected global::Ext.Net.ToolbarSeparator ToolbarSeparator5;

        protected global::Ext.Net.ToolbarTextItem tItemDate;

        protected global::Ext.Net.ToolbarSeparator ToolbarSeparator3;

        protected global::Ext.Net.ToolbarTextItem tItemVersion;

        protected global::Ext.Net.ToolbarSeparator ToolbarSeparator1;

        protected global::Ext.Net.ToolbarTextItem tItemCompany;

        protected global::Ext.Net.TabPanel tabPanel;

        protected global::Ext.Net.Panel pnlDashboard;

        protected global::System.Web.UI.WebControls.HiddenField hdnMenu;
    }
}
