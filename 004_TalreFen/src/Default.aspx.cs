/*
 * Runs the login page. The first request clears the session and fills the form. The login button
 * posts the browser size back to Login, which stores the connection details in the session and
 * gets a session id from the server. Server type "0" goes through the local UniqueHandler, which
 * receives the password through application state; any other type posts a login string straight to
 * the host.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Reflection;
using Ext.Net;
using System.Net.Sockets;
using TalreFen.Core.Classes;
using Ellano.Core.Engine;
using TalreFen.Forms;
using ZALLAFEN.Core.Engine.Utilities;
using TalreFen.Core.Enums;

namespace TalreFen
{
	public partial class Default : System.Web.UI.Page
	{
		protected void Page_Load(object sender, EventArgs e)
		{
			if (!IsPostBack)
		    {
		        // Clearing on the first load means a reloaded login page never keeps a previous
		        // user's session values.
		        Session.Clear();
		        txtUsername.Text = "DEMOUSER";
		        txtPassword.Text = "PASSWORD_PLACEHOLDER";
		        txtHost.Text = "appserver.example";
		        
		        Array servers = Enum.GetValues(typeof(ServerType));
		        // Each ServerType member becomes an item that uses its integer value and shows
		        // underscores as spaces, so a member named A_B would appear as "A B".
		        foreach(var server in servers)
		        	cmbServerType.Items.Add(new Ext.Net.ListItem(Enum.GetName(typeof(ServerType), server).Replace("_", " "), Convert.ToInt32(server)));
		        
		        cmbServerType.Select(0);
		        LoginWindow.Title = GetTitle();
		        this.Title = LoginWindow.Title;
		    }
		}

		protected void btnLogin_Click(object sender, DirectEventArgs e)
        {
            try
            {
				int width = Convert.ToInt32(e.ExtraParams["Width"]);
                int height = Convert.ToInt32(e.ExtraParams["Height"]);
				// Login throws on failure, so the redirect is reached only after it returns. The
				// catch passes the exception message back to the client.
				Login(txtUsername.Text, txtPassword.Text, txtHost.Text, Convert.ToString(cmbServerType.SelectedItem.Value), this, width, height);
                Response.Redirect("~/Forms/Desktop.aspx", true);
                e.Success = true;
            }
			catch(Exception ex){ 
				e.ErrorMessage = ex.Message; 
				e.Success = false;
			}
        }

        public void Login(string user, string password, string host, string type, Page page, int width, int height)
		{
        	Session["ConnectType"] = type;
			Session["ServerName"] = host;
			// The id is reset before contacting the server, so a failed login leaves no earlier
			// session id behind.
			Session["baseSessionId"] = null;
			Session["BrowserWidth"] = width;
			Session["BrowserHeight"] = height;
			string connectUrl = null;
			
			string [] data;
			
			Functions.CheckServer(host);
			if(type.Equals("0"))
			{
				// Builds the absolute URL of the handler on this same site from the current
				// request's scheme and authority.
				connectUrl = Page.Request.Url.Scheme + "://" + Page.Request.Url.Authority + Page.ResolveUrl("~/UniqueHandler.ashx");
				// The password stays in this application: the handler reads it from the application state
				string login = Guid.NewGuid().ToString();
				Application[login] = password;
				try
				{
					data = Functions.Communicate("Login", connectUrl + "?server=" + HttpUtility.UrlEncode(host) + "&user=" + HttpUtility.UrlEncode(user) + "&login=" + login);
				}
				finally
				{
					Application.Remove(login);
				}
			}
			else
			{
				connectUrl = "http://" + host + "/unique/ADM.uni";
				// The fields are joined with tildes in this order: ADM, user, password, client
				// address, platform and client info.
				string loginString = "ADM~" + user + "~" + password + "~" + Request.UserHostAddress + "~" + Request.Browser.Platform + "~" + Desktop.GetClientInfo(this);
				data = Functions.Communicate(loginString, connectUrl);
			}
			
			// An empty first element counts as a failed login. On success, data[0] is kept as
			// LastResult and data[1] as baseSessionId.
			if(string.IsNullOrEmpty(data[0]))
				throw new Exception("Unable to perform Login - Response is invalid");
				
			Session["ConnectURL"] = connectUrl;
			Session["UserName"] = user;
			Session["LastResult"] = data[0];
			Session["baseSessionId"] = data[1];
		}
        
        public static string GetTitle()
        {
        	// Returns the product name, two spaces, "v." and the executing assembly's version.
        	return GetProductName() + "  v." + Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }
        
        public static string GetProductName()
        {
            return "Unique";
        }
	}
}
