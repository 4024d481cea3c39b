/*
 * Tests the TalreFen page logic without a browser. Menus and toolbars are built from the delimited
 * strings and lists the server sends. Server components are constructed from two 24-slot property
 * arrays and then populated, reverted and cleared. ServerInstruction parses batches of server
 * instructions and routes each one to an IPanelContainer. RecordingContainer stands in for the
 * page and records each call in order, so the tests can assert exactly which container methods ran
 * and what was sent back. One grid test runs inside a separate AppDomain with its own HttpContext.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Hosting;
using Ext.Net;
using TalreFen.Core.Classes;
using TalreFen.Core.Components.Server;
using TalreFen.Core.Enums;
using TalreFen.Core.Interfaces;
using Xunit;
using Button = TalreFen.Core.Components.Server.Button;
using ComboBox = TalreFen.Core.Components.Server.ComboBox;
using Label = TalreFen.Core.Components.Server.Label;
using MenuItem = TalreFen.Core.Classes.MenuItem;
using TextArea = TalreFen.Core.Components.Server.TextArea;

namespace Tests
{
    /// <summary>Plays the page's part: records what the instruction hands to its container.</summary>
    public class RecordingContainer : IPanelContainer
    {
        /// <summary>
        /// Calls logs the container methods in the order ServerInstruction invokes them; Sent logs
        /// only what Communicate posts back.
        /// </summary>
        public List<string> Calls = new List<string>();
        public List<string> Sent = new List<string>();
        /// <summary>
        /// Config and Style keep only the arguments of the latest UpdateStatusBar call.
        /// </summary>
        public StatusBarStatusConfig Config;
        public string Style;

        public ServerInstruction Instruction { get; set; }
        public string DialogCode { get; set; }

        public void InterpretCommand(string[] data)
        {
            // A "Boom" command throws so the tests can check that ParseResult records the failure
            // and carries on with the rest of the batch.
            if (data[0] == "Boom")
            {
                throw new Exception("bad command");
            }
            Calls.Add("Interpret " + data[0]);
        }

        public void BuildScreen(string loadString, List<string> postInstructions)
        {
            // The post-instructions are logged comma-joined after "then", which the routing test
            // compares verbatim.
            Calls.Add("BuildScreen " + loadString + " then " + string.Join(",", postInstructions));
        }

        public void Communicate(string command, string data)
        {
            Sent.Add(command + "=" + data);
        }

        public void ParseResult(string data) { }

        public void ShowMessage(string[] data, MessageType type)
        {
            Calls.Add(type + " " + data[0]);
        }

        public void UpdateStatusBar(string[] data, MessageType type, StatusBarStatusConfig config, string style)
        {
            Config = config;
            Style = style;
        }

        public void StartFileProgress(string file, string[] data) { }
        public void UpdateFileProgress(string[] data) { Calls.Add("UpdateFileProgress"); }
        public void StartProgress(string[] data) { Calls.Add("StartProgress"); }
        public void StopProgress(string[] data) { Calls.Add("StopProgress"); }
    }

    public class TalreFenTests
    {
        /// <summary>
        /// Builds a 24-slot array of empty strings and fills the given index and value pairs. For
        /// example, Slots("0", "grdLines", "13", "1") sets slots 0 and 13, and an index of 24 or
        /// more throws.
        /// </summary>
        private static string[] Slots(params string[] pairs)
        {
            string[] slots = Enumerable.Repeat(string.Empty, 24).ToArray();
            for (int i = 0; i < pairs.Length; i += 2)
            {
                slots[Convert.ToInt32(pairs[i])] = pairs[i + 1];
            }
            return slots;
        }

        [Fact]
        public void BuildMenuNestsItemsAndChainsActions()
        {
            // Each item is ü-separated: title, type letter, code, then its path of indices. Paths
            // 0ü0, 0ü1 and 0ü2 are top-level, while 0ü1ü0 and 0ü1ü1 nest under Reports. The
            // leading "MenuLoad" and empty entries produce no items.
            MenuItem root = MenuItem.BuildMenu(new[] { "MenuLoad", "",
                "CustomersüsüCUSTü0ü0", "Reportsümüü0ü1", "SalesülüSALESü0ü1ü0", "Runüpü RUN ü0ü1ü1", "Oddüxü ODD ü0ü2" });

            Assert.Equal(MenuType.Root, root.Type);
            Assert.Equal(new[] { "Customers", "Reports", "Odd" }, root.SubItems.Select(m => m.Title));
            Assert.Equal(MenuType.Screen, root.SubItems[0].Type);
            // The action joins the path, the type letter and the code with ý and ends with üStart.
            Assert.Equal("0ü0ýsýCUSTüStart", root.SubItems[0].Action);
            MenuItem reports = root.SubItems[1];
            Assert.Equal(MenuType.Folder, reports.Type);
            // Letter "l" yields a Screen like "s", "p" a Program and "m" a Folder; "x" falls to
            // Other.
            Assert.Equal(new[] { MenuType.Screen, MenuType.Program }, reports.SubItems.Select(m => m.Type).ToArray());
            Assert.Equal("0ü1ü0ýlýSALESüStart", reports.SubItems[0].Action);
            Assert.Same(reports, reports.SubItems[1].Parent);
            Assert.Equal(MenuType.Other, root.SubItems[2].Type);
            // The item's parent is the root, which adds no path, so the action is just ü, the
            // item's third constructor argument, and üStart.
            Assert.Equal("üparentüStart", MenuItem.CalcParentAction(new MenuItem("P", "p", "parent") { Parent = root }));
        }

        [Fact]
        public void ToolbarBuildsGroupsInOrder()
        {
            // With no button list, the default bar holds these six groups in this order.
            Toolbar bar = ToolbarButton.BuildBar(new Toolbar());

            Assert.Equal(new[] { "screen", "drill", "grid", "export", "special", "print" }, bar.Items.Select(m => m.ID));
            ButtonGroup drill = (ButtonGroup)bar.Items[1];
            Assert.Equal("Drill Actions", drill.Title);
            Assert.Equal(new[] { "btn_F2", "btn_F3", "btn_F4" }, drill.Items.Select(m => m.ID));
            // The first drill button, btn_F2, carries the command "Select/Drill".
            Assert.Equal("Select/Drill", ((Ext.Net.Button)drill.Items[0]).CommandName);
        }

        [Fact]
        public void ToolbarButtonListsAddGroupAndChangeTip()
        {
            var buttons = new List<ToolbarButton>();
            // Adding the same name twice stores it once. Refund, a name without its own group,
            // goes to OtherButton with the tip "click here to " plus its name.
            ToolbarButton.AddButton("Reset", buttons);
            ToolbarButton.AddButton("Reset", buttons);
            ToolbarButton.AddButton("Refund", buttons);
            ToolbarButton.AddButton("Refund", buttons);
            Assert.Equal(new[] { "btn_Reset", "btn_Refund" }, buttons.Select(b => b.Id));
            Assert.Equal(ToolbarButtonType.OtherButton, buttons[1].Group);
            Assert.Equal("click here to Refund", buttons[1].ToolTip);

            // Adding the function group adds three buttons the first time and none the second, so
            // the count is 2 + 3 = 5.
            ToolbarButton.AddGroup(ToolbarButtonType.FunctionButton, buttons);
            ToolbarButton.AddGroup(ToolbarButtonType.FunctionButton, buttons);
            Assert.Equal(5, buttons.Count);

            // ChangeTip rebuilds the tip from the same "click here to " prefix with the new text.
            ToolbarButton.ChangeTip("Refund", "pay back", buttons);
            Assert.Equal("click here to pay back", buttons[1].ToolTip);

            // Built from the list, the bar has only screen, drill and other groups. Refund heads
            // the other group, so Reset is placed elsewhere.
            Toolbar bar = ToolbarButton.BuildBar(new Toolbar(), buttons);
            Assert.Equal(new[] { "screen", "drill", "other" }, bar.Items.Select(m => m.ID));
            Assert.Equal("btn_Refund", ((ButtonGroup)bar.Items[2]).Items[0].ID);
        }

        [Fact]
        public void UpdateToolbarFollowsTheComponent()
        {
            Toolbar bar = ToolbarButton.BuildBar(new Toolbar());
            ButtonGroup drill = (ButtonGroup)bar.Items.Find(m => m.ID == "drill");
            // F2 is disabled first so the test shows that UpdateToolbar turns it back on for a
            // grid.
            drill.Items[0].Enabled = false;
            // Slot 13 of the grid's second array is set to "1".
            var grid = new Grid(Slots("0", "grdLines"), Slots("13", "1"));

            ToolbarButton.UpdateToolbar(bar, grid);
            Assert.True(drill.Items[0].Enabled);
            Assert.False(drill.Items[1].Enabled);
            Assert.True(bar.Items.Find(m => m.ID == "grid").Enabled);
            Assert.False(bar.Items.Find(m => m.ID == "export").Enabled);

            // A text area reverses the grid case: the grid group goes off and export comes on.
            ToolbarButton.UpdateToolbar(bar, new TextArea(Slots("0", "txtNotes", "3", "40", "4", "5"), Slots()));
            Assert.False(bar.Items.Find(m => m.ID == "grid").Enabled);
            Assert.True(bar.Items.Find(m => m.ID == "export").Enabled);
        }

        [Fact]
        public void GridRowLockReachesTheClientAsAScriptBoolean()
        {
            // A request switches this process's configuration to System.Web's, which the server list test reads: another domain
            AppDomain domain = AppDomain.CreateDomain("grid", null, AppDomain.CurrentDomain.SetupInformation);
            // DoCallBack runs the static method in the new domain. The scripts come back through
            // the domain's data, since only that domain's configuration is switched by the
            // request.
            domain.DoCallBack(LockGridRows);
            Assert.Equal("grdLines.gridRowLock = true; grdLines.gridRowLock = false;", domain.GetData("scripts"));
        }

        private static void LockGridRows()
        {
            // A SimpleWorkerRequest gives the grid an HttpContext whose Items can collect scripts;
            // its output goes to a discarded StringWriter.
            HttpContext.Current = new HttpContext(new SimpleWorkerRequest("/", Directory.GetCurrentDirectory(), "x.aspx", "", new StringWriter()));
            // Static client ids keep "grdLines" unchanged in the generated script.
            var grid = new Grid(Slots("0", "grdLines"), Slots()) { ClientIDMode = System.Web.UI.ClientIDMode.Static };
            grid.SetGridRowLock(true);
            grid.SetGridRowLock(false);
            // The grid's scripts are collected as a list in HttpContext.Items under the typeof(X)
            // key. Joined with spaces, they give the string the test expects.
            AppDomain.CurrentDomain.SetData("scripts", string.Join(" ", (List<string>)HttpContext.Current.Items[typeof(X)]));
        }

        [Fact]
        public void ParseResultRoutesEachInstruction()
        {
            var container = new RecordingContainer();
            var instruction = new ServerInstruction(container);

            // þ separates instructions and ý separates the fields inside one. ColourChooser and
            // the empty entry produce no call, and Boom's exception is collected instead of
            // stopping the batch.
            List<string> errors = instruction.ParseResult(string.Join("þ", "MessageýýHi", "Errýýbad", "ErrStatusýoops", "Statusýýok",
                "Displayýýrunningý50", "Questionýýsure?ýýyes", "Transferýýfile", "ColourChooser", "", "Boom", "SessAccýýDEMO",
                "ScreenLoadý[C] Customers", "Messageýýlater", "Statusýýlater"));

            // Message maps to Info and Err to ErrorRevert; the Status forms get their own types,
            // Display maps to Progress and Transfer to TransferProgress. SessAcc goes to
            // InterpretCommand. ScreenLoad hands the instructions after it to BuildScreen rather
            // than routing them itself.
            Assert.Equal(new[] { "Info Message", "ErrorRevert Err", "ErrorRevertStatus ErrStatus", "InfoStatus Status",
                "Progress Display", "Question Question", "TransferProgress Transfer", "Interpret SessAcc",
                "BuildScreen ScreenLoadý[C] Customers then Messageýýlater,Statusýýlater" }, container.Calls);
            // Each failed command yields "Command:" plus its name, " - Error " and the exception
            // message.
            Assert.Equal(new[] { "Command:Boom - Error bad command" }, errors);
            // After this batch more data is still expected; the lone SessDate batch clears the
            // flag.
            Assert.True(instruction.MoreDataToCome);

            instruction.ParseResult("SessDateýý1 Jan");
            Assert.False(instruction.MoreDataToCome);
        }

        [Fact]
        public void StatusBarConfigByType()
        {
            var container = new RecordingContainer();
            var instruction = new ServerInstruction(container);

            // For a reverting error status, the text comes from the second field, with the
            // exclamation icon and the error class.
            instruction.ShowMessage(new[] { "ErrStatus", "failed", "", "", "" }, MessageType.ErrorRevertStatus);
            Assert.Equal("failed", container.Config.Text);
            Assert.Equal(Icon.Exclamation, container.Config.Icon);
            Assert.Equal("x-status-error-text", container.Style);

            // A "B" in the fourth field replaces the class with a blue bold inline style.
            instruction.ShowMessage(new[] { "ErrStatus", "failed", "", "B" }, MessageType.ErrorStatus);
            Assert.Equal("color:#0000FF; font-weight:bold;", container.Style);

            // Info status takes its text from the third field instead; a "G" in the fourth field
            // gives a green inline style.
            instruction.ShowMessage(new[] { "Status", "", "done" }, MessageType.InfoStatus);
            Assert.Equal("done", container.Config.Text);
            Assert.Equal("x-status-info-text", container.Style);

            instruction.ShowMessage(new[] { "Status", "", "done", "G" }, MessageType.InfoStatus);
            Assert.Equal("color:#008000", container.Style);
        }

        [Fact]
        public void ProgressOpensOnceAndClosesAtHundred()
        {
            var container = new RecordingContainer();
            var instruction = new ServerInstruction(container);

            // Reaching 100 when no progress is open does nothing. At 40 progress opens, 70 only
            // updates, and 100 closes, leaving exactly one start and one stop.
            instruction.ShowMessage(new[] { "Display", "", "x", "100" }, MessageType.Progress);
            Assert.Empty(container.Calls);
            instruction.ShowMessage(new[] { "Display", "", "x", "40" }, MessageType.Progress);
            instruction.ShowMessage(new[] { "Display", "", "x", "70" }, MessageType.Progress);
            Assert.True(instruction.InProgress);
            instruction.ShowMessage(new[] { "Display", "", "x", "100" }, MessageType.Progress);

            Assert.Equal(new[] { "StartProgress", "StopProgress" }, container.Calls);
            Assert.False(instruction.InProgress);
        }

        [Theory]
        [InlineData("upload_", "ExcelCSV.Closed", "abc")]
        [InlineData("clipboard_", "ClientPaste.Closed", "äbc")]
        public void UploadSendsBlocksThenCloses(string prefix, string closing, string first)
        {
            // The file prefix decides the closing command: upload_ ends with ExcelCSV.Closed and
            // clipboard_ with ClientPaste.Closed.
            string file = prefix + Guid.NewGuid().ToString("N") + ".txt";
            File.WriteAllText(file, first + "defg");
            try
            {
                var container = new RecordingContainer();
                // With a block size of 3, the seven characters go out as two full blocks, then "g"
                // with the closing command, one per transfer message.
                var instruction = new ServerInstruction(container) { UploadFileName = file, ServerBlockSize = 3 };

                for (int i = 0; i < 3; i++)
                {
                    instruction.ShowMessage(new[] { "Transfer", "", "file" }, MessageType.TransferProgress);
                }

                // The "äbc" case shows blocks count characters, not UTF-8 bytes: the two-byte ä
                // still leaves "äbc" as the first block. Ordinal comparison checks it exactly.
                Assert.Equal(new[] { "TransferNext=" + first, "TransferNext=def", closing + "=g" }, container.Sent, StringComparer.Ordinal);
                Assert.Equal(3, container.Calls.Count(c => c == "UpdateFileProgress"));
                // After the upload closes, a progress message still opens progress as usual.
                instruction.ShowMessage(new[] { "Display", "", "x", "50" }, MessageType.Progress);
                Assert.Contains("StartProgress", container.Calls);
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void DefaultStringFollowsFocusType()
        {
            var box = new TextBox(Slots("0", "txtName"), Slots());
            box.Populate(new[] { "", "" }, false);

            // With Notify_Always an empty value gives an empty string, while Notify_OnChange gives
            // null.
            box.FocusType = FocusNotify.Notify_Always;
            Assert.Equal(string.Empty, ServerInstruction.GetDefaultString(box));
            box.FocusType = FocusNotify.Notify_OnChange;
            Assert.Null(ServerInstruction.GetDefaultString(box));
            box.Populate(new[] { "", "Ann" }, false);
            // Once the value is set, the box's own GetDefaultString returns it.
            Assert.Equal("Ann", box.GetDefaultString());
            box.FocusType = FocusNotify.Notify_WhenValueEmpty;
            // Notify_WhenValueEmpty gives null once the box holds a value.
            Assert.Null(ServerInstruction.GetDefaultString(box));
        }

        [Fact]
        public void TextBoxFromPropertyArrays()
        {
            // Slots 0 and 6 of the first array give the id and the tooltip. The flags in the
            // second array disable the box, set its focus, blur and bar options, and turn
            // PreSelect off, which a box without them leaves on.
            var box = new TextBox(Slots("0", "txtName", "6", "Your name"), Slots("9", "1", "11", "1", "12", "2", "13", "1", "15", "1", "22", "1"));

            Assert.Equal("txtName", box.ServerId);
            Assert.False(box.Enabled);
            Assert.Equal("Your name", box.ToolTips[0].Html);
            Assert.Equal(FocusNotify.Notify_Always, box.FocusType);
            Assert.Equal(BlurNotify.Notify_WhenServerEmpty, box.BlurType);
            Assert.Equal(new[] { "F1", "F2", "F4" }, box.BarOptions);
            Assert.False(box.PreSelect);
            Assert.True(new TextBox(Slots("0", "t2"), Slots()).PreSelect);

            // Populating with true sets the server value "abc". False with a third "true" appends
            // "def".
            box.Populate(new[] { "", "abc" }, true);
            box.Populate(new[] { "", "def", "true" }, false);
            Assert.Equal("abcdef", box.GetValue());
            // The first Revert returns false and restores "abc"; the second returns true.
            Assert.False(box.Revert());
            Assert.Equal("abc", box.GetValue());
            Assert.True(box.Revert());
            // The word "clear" with true empties the server value.
            box.Populate(new[] { "", "clear" }, true);
            Assert.Equal(string.Empty, box.ServerValue);
        }

        [Fact]
        public void ComboBoxItemsAndSelection()
        {
            // Slot 11 lists items as text ö value joined by ø, and slot 12 picks the selected
            // value. Without slot 12 the first item is chosen; without slot 11 there are no items.
            var combo = new ComboBox(Slots("0", "cmbRegion", "11", "NorthöNøSouthöS", "12", "S"), Slots());

            Assert.Equal(new[] { "North", "South" }, combo.Items.Select(i => i.Text));
            Assert.Equal(new[] { "N", "S" }, combo.Items.Select(i => i.Value));
            Assert.Equal("S", combo.GetValue());
            Assert.Equal("S", combo.ServerValue);
            Assert.Equal("N", new ComboBox(Slots("11", "NorthöNøSouthöS"), Slots()).GetValue());
            Assert.Empty(new ComboBox(Slots(), Slots()).Items);

            // An unknown value is added as a third item and selected; Revert goes back to the
            // server's "S".
            combo.Populate(new[] { "", "West" }, false);
            Assert.Equal("West", combo.GetValue());
            Assert.Equal(3, combo.Items.Count);
            Assert.False(combo.Revert());
            Assert.Equal("S", combo.GetValue());
            // "clear" with true removes all items and leaves an empty value.
            combo.Populate(new[] { "", "clear" }, true);
            Assert.Empty(combo.Items);
            Assert.Equal(string.Empty, combo.GetValue());
        }

        [Fact]
        public void TextAreaKeepsNewlinesAsMarker()
        {
            // ù marks a line break in server text: Value shows a newline, while ServerValue keeps
            // ù.
            var area = new TextArea(Slots("0", "txtNotes", "3", "40", "4", "5"), Slots("14", "1"));

            Assert.Equal(new[] { "F1", "F3", "EXPORT" }, area.BarOptions);
            area.Populate(new[] { "", "oneùtwo" }, true);
            Assert.Equal("one\ntwo", area.Value);
            Assert.Equal("oneùtwo", area.ServerValue);
            // A third field of "true" appends the new text; Revert drops it and restores the
            // server text.
            area.Populate(new[] { "", "ùthree", "true" }, false);
            Assert.Equal("oneùtwoùthree", area.GetValue());
            Assert.False(area.Revert());
            Assert.Equal("one\ntwo", area.Value);
        }

        [Fact]
        public void ButtonAndLabelFromPropertyArrays()
        {
            // Slot 5 is text&id: "Save&btnSave" gives the text, and the id that is also the
            // command. An empty id, as in "Print&", falls back to the text.
            var button = new Button(Slots("5", "Save&btnSave", "6", "Save it"), Slots("9", "1", "15", "1"));
            Assert.Equal("btnSave", button.ID);
            Assert.Equal("btnSave", button.CommandName);
            Assert.Equal("Save", button.Text);
            Assert.False(button.Enabled);
            Assert.Equal(Icon.Find, button.Icon);
            Assert.Equal("Save it", button.ToolTips[0].Html);
            Assert.Equal("Print", new Button(Slots("5", "Print&"), Slots()).ID);

            // A label's slot 5 is text&icon&id. "Name&info&" has no id, so it becomes lbl_ plus
            // the text with spaces replaced by underscores. The info icon leaves Text null.
            var label = new Label(Slots("5", "Name&&lblName"), Slots());
            Assert.Equal("lblName", label.ID);
            Assert.Equal("Name", label.Text);
            var iconLabel = new Label(Slots("5", "Name&info&"), Slots());
            Assert.Equal("lbl_Name", iconLabel.ID);
            Assert.Equal("lbl_First_Name", new Label(Slots("5", "First Name&&"), Slots()).ID);
            Assert.Null(iconLabel.Text);
            Assert.Equal(Icon.Information, iconLabel.Icon);
            // Populating a label changes its text but leaves ServerValue empty.
            label.Populate(new[] { "", "New" }, true);
            Assert.Equal("New", label.Text);
            Assert.Equal(string.Empty, label.ServerValue);
        }
    }
}
