/*
 * Hosts a desktop page whose menu, tabs, status bar and dialogs are driven by server messages.
 * Commands go out through Communicate, which sends them with Functions.Communicate and passes each
 * reply to a ServerInstruction. That instruction calls back into the page through IPanelContainer
 * to run commands, load screens, show messages and track progress. The instruction is created
 * fresh on each request, so progress and upload state live in ViewState. InitializeInstruction
 * copies that state into a new instruction, and the progress callbacks copy it back. The menu is
 * rebuilt from a VM-joined string on every Init so that its dynamic items and click events exist
 * on postbacks.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Web;
using System.Web.UI;

using Ext.Net;

using ZALLAFEN.Core.Engine.Utilities;

using TalreFen.Core.Interfaces;
using TalreFen.Core.Classes;
using TalreFen.Core.Enums;

using MenuItem = TalreFen.Core.Classes.MenuItem;

namespace TalreFen.Forms
{
    public partial class Desktop : Page, IPanelContainer, IPostBackEventHandler
    {
        /// <summary>
        /// Null until ParseResult creates it. This field is per request, so it does not survive a
        /// postback.
        /// </summary>
        private ServerInstruction instruction = null;

        [DefaultValue(false), Description("Indicator to Determine if the Progress Window is being displayed"), Meta]
        public bool InProgress
        {
            // Each ViewState property reads its type's zero value (false, 0 or an empty string)
            // until it is first set, because Convert maps a missing entry to that value.
            get { return Convert.ToBoolean(ViewState["InProgress"]); }
            set { ViewState.Add("InProgress", value); }
        }

        [DefaultValue(false), Description("Indicator to Determine if More Data is Required from the Server"), Meta]
        public bool MoreDataToCome
        {
            get { return Convert.ToBoolean(ViewState["MoreDataToCome"]); }
            set { ViewState.Add("MoreDataToCome", value); }
        }

        [DefaultValue(""), Description("Current FileName of the In-Progress Upload"), Meta]
        public string UploadFileName
        {
            get { return Convert.ToString(ViewState["UploadFileName"]); }
            set { ViewState.Add("UploadFileName", value); }
        }

        [DefaultValue(0), Description("Current Server Upload Rate"), Meta]
        public int ServerBlockSize
        {
            get { return Convert.ToInt32(ViewState["ServerBlockSize"]); }
            set { ViewState.Add("ServerBlockSize", value); }
        }

        [DefaultValue(0), Description("Current Byte Count Uploaded to the Server"), Meta]
        public long UploadBytes
        {
            get { return Convert.ToInt64(ViewState["UploadBytes"]); }
            set { ViewState.Add("UploadBytes", value); }
        }

        protected void Page_Init(object sender, EventArgs e)
        {
            // The menu runs on every request, postbacks included, so the dynamically created menu
            // items and their DirectEvents exist again when a click is handled.
            BuildMenu();
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            if (!IsPostBack)
            {
                // The status panel, the replay of the last server result and the toolbar run only
                // on the first request.
                SetupUI();
                BuildToolbar();
            }
        }

        #region IPanelContainer Members

        public ServerInstruction Instruction
        {
            get { return this.instruction; }
            set { this.instruction = value; }
        }

        public string DialogCode { get; set; }

        public void InterpretCommand(string[] data)
        {
            // data[0] names the command; the Sess* commands take their value from data[2].
            if (data[0].Equals("Client.Info.Request"))
            {
                SendClientInfo();
            }
            else if (data[0].Equals("Menu.Local"))
            {
                try
                {
                    throw new Exception("Still to Complete");
                }
                catch (Exception)
                {
                    Communicate("Menu.Local.Fail", null);
                }
            }
            else if (data[0].Equals("MenuLoad"))
            {
                // The whole array, including the command name, is rejoined with VM and stored in
                // the hidden field, and BuildMenu reads it back from there.
                hdnMenu.Value = Language.FormulateString(data, Convert.ToString(Functions.VM));
                BuildMenu();
            }
            else if (data[0].Equals("Logoff"))
            {
                try
                {
                    // A failure while disconnecting is ignored so that the browser is always sent
                    // back to the start page.
                    Communicate("Disconnect", null);
                }
                catch (Exception)
                {
                    // Do Nothing
                }

                X.AddScript("document.location = '" + this.ResolveUrl("~/Default.aspx") + "';");
            }
            else if (data[0].Equals("SessAcc"))
            {
                this.tItemAccount.Text = data[2];
            }
            else if (data[0].Equals("SessDate"))
            {
                this.tItemDate.Text = data[2];
            }
            else if (data[0].Equals("SessHdg"))
            {
                // The product name, server name and heading are JavaScript-encoded as one string
                // before being placed inside the script's quoted argument.
                X.AddScript("window.setTitle('" + HttpUtility.JavaScriptStringEncode(Default.GetProductName() + " - " + Convert.ToString(Session["ServerName"]) + " - " + data[2]) + "');");
            }
        }

        public void BuildScreen(string loadString, List<string> postInstructions)
        {
            try
            {
                // The load string is split on VM into LoadRequest fields. Its LoadData field is
                // then split on SVM into 19 screen-load fields.
                string[] main = Language.FormulateArray(loadString, Functions.VM, (int)LoadRequest.Tabname);
                string[] load = Language.FormulateArray(main[(int)LoadRequest.LoadData], Functions.SVM, 19);

                // The raw load string and the post instructions are kept in the session for later
                // reads.
                Page.Session["LastScreenLoad"] = loadString;
                Page.Session["LastPost"] = postInstructions;

                string controlName = "frm_UniqueScreen";
                string title = "Unique";

                // A title shaped like "name] text" is split at the first ']'. For "frm_Cust]
                // Customers", loc is 8, so controlName is "frm_Cust]" (bracket kept) and the title
                // is "Customers". Math.Min keeps the start index within range when nothing follows
                // the bracket. A ']' at index 0, or no bracket at all, keeps the
                // "frm_UniqueScreen"/"Unique" defaults.
                int loc = load[(int)ScreenLoad.Title].IndexOf(']');
                if (loc > 0)
                {
                    controlName = load[(int)ScreenLoad.Title].Substring(0, loc + 1);
                    title = load[(int)ScreenLoad.Title].Substring(Math.Min(loc + 2, load[(int)ScreenLoad.Title].Length));
                }
                
                X.AddScript("loadTab('" + HttpUtility.JavaScriptStringEncode(controlName) + "', '" + HttpUtility.JavaScriptStringEncode(title) + "','" + HttpUtility.JavaScriptStringEncode(Convert.ToString(Page.Session["baseSessionId"])) + "');");
            }
            catch (Exception e)
            {
                // On failure the error is shown and the server is told with "ScreenLoad.Failure"
                // before the exception is rethrown to the caller.
                ShowMessage(new string[] { e.Message }, MessageType.ErrorUnique);
                Communicate("ScreenLoad.Failure", null);
                throw e;
            }
        }

        public void Communicate(string command, string data)
        {
            string resultData = null;

            try
            {
                string commandString = command;
                if (data != null)
                {
                    // The data is appended after a VM separator; a null data sends only the
                    // command name.
                    commandString += Functions.VM + data;
                }

                resultData = Functions.Communicate(commandString, Page);
            }
            catch (Exception e)
            {
                // A send failure is shown to the user and the method returns, so callers never see
                // the exception.
                ShowMessage(new string[] { UI.GetError("Unable to send Data to Server", e) }, MessageType.ErrorUnique);
                return;
            }

            // An empty or missing reply ends the call without parsing.
            if (string.IsNullOrEmpty(resultData))
            {
                return;
            }

            try
            {
                ParseResult(resultData);
            }
            catch (Exception e)
            {
                ShowMessage(new string[] { UI.GetError("Unable to Parse Return Data from Server", e) }, MessageType.ErrorUnique);
                return;
            }
        }

        public void ShowMessage(string[] data, MessageType type)
        {
            (this.instruction ?? new ServerInstruction(this)).ShowMessage(data, type);
        }

        public void UpdateStatusBar(string[] data, MessageType type, StatusBarStatusConfig config, string style)
        {
            if (type == MessageType.ClearStatus)
            {
                this.StatusBar.ClearStatus();
            }
            else
            {
                ServerInstruction.UpdateStatusBar(config, this.StatusBar, style);
            }
        }

        public void StartFileProgress(string file, string[] data)
        {
            // The upload counters are reset in both the page's ViewState and the live instruction,
            // so the two start out equal. This relies on the instruction already existing, because
            // it is the instruction that calls this method.
            this.UploadBytes = 0L;
            this.UploadFileName = file;
            this.ServerBlockSize = Convert.ToInt32(data[(int)ProgressStart.BlockSize]);

            this.instruction.UploadBytes = 0L;
            this.instruction.UploadFileName = file;
            this.instruction.ServerBlockSize = this.ServerBlockSize;

            this.instruction.ShowMessage(data, MessageType.TransferProgress);
        }

        public void StartProgress(string[] data)
        {
            // The instruction owns the progress state, and these callbacks copy it into ViewState
            // so that it outlasts the request.
            this.InProgress = this.instruction.InProgress;
        }

        public void StopProgress(string[] data)
        {
            this.InProgress = this.instruction.InProgress;
        }

        public void UpdateFileProgress(string[] data)
        {
            this.UploadFileName = this.instruction.UploadFileName;
            this.UploadBytes = this.instruction.UploadBytes;
            this.ServerBlockSize = this.instruction.ServerBlockSize;
            this.InProgress = this.instruction.InProgress;
        }

        public void ParseResult(string data)
        {
            if (this.instruction == null)
            {
                // The instruction is created on first use and seeded from ViewState, so it resumes
                // from the progress and upload state saved by earlier requests.
                this.instruction = new ServerInstruction(this);
                InitializeInstruction();
            }

            List<string> errors = this.instruction.ParseResult(data);

            // Cannot Handles Exceptions Unless they Bubble up Using AjaxSuccess
            if (errors.Count > 0)
            {
                // Every error is appended on its own line after a fixed heading.
                ResourceManager.AjaxErrorMessage = "There where errors processing the Server Response";
                foreach (string item in errors)
                {
                    ResourceManager.AjaxErrorMessage += "\n" + item;
                }
                ResourceManager.AjaxSuccess = false;
            }
        }

        #endregion

        private void SendClientInfo()
        {
            // The client details reuse the browser size stored in the session. If either size
            // entry is missing, ToString on null throws.
            string response = GetClientInfo(this);
            Communicate("Client.Info", response);
        }

        public static string GetClientInfo(Page page)
        {
            string width = page.Session["BrowserWidth"].ToString();
            string height = page.Session["BrowserHeight"].ToString();
            // The reply is built as width SVM height, VM, a fixed pair, VM, platform SVM user
            // agent, VM, host address, VM, and then 0 SVM 0 SVM width SVM height.
            string dimension = width + Functions.SVM + height;
            string response = dimension + Functions.VM;
            response += "Microsoft" +
                Functions.SVM +
                "4.0" +
                Functions.VM +
                page.Request.Browser.Platform +
                Functions.SVM +
                page.Request.UserAgent;

            response += Functions.VM + page.Request.UserHostAddress;
            response += Functions.VM + "0" + Functions.SVM + "0" +
                Functions.SVM + width + Functions.SVM + height;

            return response;
        }

        protected void Logoff(object sender, DirectEventArgs e)
        {
            Communicate("Logoff", null);
            // Marking the event successful lets the client-side DirectEvent complete even though
            // the server reply was handled in Communicate.
            e.Success = true;
        }

        private void InitializeInstruction()
        {
            // This is the reverse of the copies made in the progress callbacks: saved ViewState
            // values move into the new instruction.
            this.instruction.MoreDataToCome = this.MoreDataToCome;
            this.instruction.InProgress = this.InProgress;
            this.instruction.UploadFileName = this.UploadFileName;
            this.instruction.UploadBytes = this.UploadBytes;
            this.instruction.ServerBlockSize = this.ServerBlockSize;
        }

        private void SetupUI()
        {
            UpdateStatusPanel();

            // The last result stored in the session is replayed on first load, so the page shows
            // what the server last sent.
            ParseResult(Convert.ToString(Session["LastResult"]));
            BuildDashboard();
        }

        private void BuildDashboard()
        {
        }

        private void UpdateStatusPanel()
        {
            tItemVersion.Text = Default.GetTitle();
            tItemUser.Text = Convert.ToString(Session["UserName"]);
            tItemDate.Text = DateTime.Now.ToString();
            this.Title = tItemVersion.Text + " - " + Convert.ToString(Session["ServerName"]);
        }

        private void BuildToolbar()
        {
            ToolbarButton.BuildBar(this.Workbar);
        }

        private void BuildMenu()
        {
            // During Init, posted data has not yet been loaded into hdnMenu, so on a postback the
            // value is read straight from the request.
            string menu = hdnMenu.Value;
            if (string.IsNullOrEmpty(menu))
            {
                menu = this.Request["hdnMenu"];
            }

            if (string.IsNullOrEmpty(menu))
            {
                return;
            }

            // Splitting on VM with a minimum of 0 keeps only the fields present, and
            // MenuItem.BuildMenu turns them into a tree.
            string[] load = Language.FormulateArray(menu, Functions.VM, 0);
            MenuItem rootItem = MenuItem.BuildMenu(load);
            BuildMenu(rootItem);
        }

        private void BuildMenu(MenuItem rootItem)
        {
            if (rootItem.SubItems == null || rootItem.SubItems.Count == 0)
            {
                return;
            }

            Button menu = null;
            Button sub;
            foreach (MenuItem item in rootItem.SubItems)
            {
                // A folder becomes its own toolbar button. All non-folder top-level items share a
                // single "Menu" button.
                if (item.Type == MenuType.Folder)
                {
                    sub = new Button(item.Title);
                    foreach (MenuItem subItem in item.SubItems)
                    {
                        BuildMenu(sub, subItem);
                    }
                    // Inserting at index 0 puts each new button before the existing toolbar items,
                    // so folders appear in reverse order of arrival, with the shared "Menu" button
                    // inserted last and therefore leftmost.
                    this.Toolbar.Items.Insert(0, sub);
                }
                else
                {
                    if (menu == null)
                    {
                        menu = new Button("Menu");
                    }
                    BuildMenu(menu, item);
                }
            }
            if (menu != null)
            {
                this.Toolbar.Items.Insert(0, menu);
            }
        }

        private void BuildMenu(Button topMenu, MenuItem item)
        {
            Menu menu = null;
            Button sub;

            // The button's first menu is reused if it already has one. Otherwise a new menu is
            // filled and attached only at the end.
            if (topMenu.Menu.Count == 0)
            {
                menu = new Menu();
            }
            else
            {
                menu = (Menu)topMenu.Menu[0];
            }

            if (item.SubItems == null || item.SubItems.Count == 0)
            {
                Ext.Net.MenuItem menuItem = new Ext.Net.MenuItem();
                menuItem.Text = item.Title;
                // The action is kept as the item's tag and also sent as the "Action" parameter of
                // its click event, which Menu_Click reads.
                menuItem.Tag = item.Action;
                if (item.Type == MenuType.Other)
                {
                    menuItem.Icon = (Ext.Net.Icon)1125;
                }
                if (item.Type == MenuType.Program)
                {
                    menuItem.Icon = (Ext.Net.Icon)4;
                }
                if (item.Type == MenuType.Screen)
                {
                    menuItem.Icon = (Ext.Net.Icon)11;
                }
                menu.Items.Add(menuItem);

                menuItem.DirectEvents.Click.Event += new ComponentDirectEvent.DirectEventHandler(Menu_Click);
                menuItem.DirectEvents.Click.EventMask.ShowMask = true;
                menuItem.DirectEvents.Click.ExtraParams.Clear();
                menuItem.DirectEvents.Click.ExtraParams.Add(new Parameter("Action", item.Action));
            }
            else
            {
                // An item with children becomes a nested button. The recursion fills that button's
                // own menu before it is added here.
                sub = new Button(item.Title);
                sub.Icon = (Ext.Net.Icon)883;
                foreach (MenuItem subItem in item.SubItems)
                {
                    BuildMenu(sub, subItem);
                }
                menu.Add(sub);
            }

            // The count is checked again, so only a menu created in this call is attached. A
            // reused menu is already on the button.
            if (topMenu.Menu.Count == 0)
            {
                topMenu.Menu.Add(menu);
            }
        }

        protected void Menu_Click(object sender, DirectEventArgs e)
        {
            // The clicked item's action is sent to the server as a "MenuRun" command.
            string data = Convert.ToString(e.ExtraParams["Action"]);
            Communicate("MenuRun", data);
        }

        /// <summary>
        /// The message boxes' callbacks (sendAck, sendAnswer) post back to the page with the acknowledgement
        /// or the answer, which go on to the server
        /// </summary>
        public void RaisePostBackEvent(string eventArgument)
        {
            // The argument is split on VM into at least 2 fields. Only acknowledgements and
            // answers are forwarded, and only an answer carries its second field; any other
            // argument is ignored.
            string[] reply = Language.FormulateArray(eventArgument, Functions.VM, 2);
            if (reply[0].Equals("Message.Ack") || reply[0].Equals("Question.Answer"))
            {
                Communicate(reply[0], reply[0].Equals("Question.Answer") ? reply[1] : null);
            }
        }
    }
}
