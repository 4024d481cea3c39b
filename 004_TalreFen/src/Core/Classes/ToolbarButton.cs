using System;
using System.Collections.Generic;
using System.Linq;
using TalreFen.Core.Enums;
using Ext.Net;
using TalreFen.Core.Interfaces;
using TalreFen.Core.Components.Server;
using Button = Ext.Net.Button;

namespace TalreFen.Core.Classes
{
    /// <summary>
    /// The ToolbarButton Class represents the a single button on the Toolbar
    /// </summary>
    public class ToolbarButton
    {
        /// <summary>
        /// The available Toolbar Buttons
        /// </summary>
        private static List<ToolbarButton> ToolButtons;
        private static readonly object ToolButtonsLock = new object();

        /// <summary>
        /// The key to this button on the toolbar
        /// </summary>
        public string Key
        {
            get;
            set;
        }

        /// <summary>
        /// The button Group
        /// </summary>
        public ToolbarButtonType Group
        {
            get;
            set;
        }

        /// <summary>
        /// The Icon of this Button
        /// </summary>
        public Icon Icon
        {
            get;
            set;
        }

        /// <summary>
        /// The ID of this button
        /// </summary>
        public string Id
        {
            get;
            set;
        }

        /// <summary>
        /// The Command for this Button
        /// </summary>
        public string Command
        {
            get;
            set;
        }

        /// <summary>
        /// The ToolTip of the Button
        /// </summary>
        public string ToolTip
        {
            get;
            set;
        }

        /// <summary>
        /// The text in the button
        /// </summary>
        public string Text
        {
            get;
            set;
        }

        /// <summary>
        /// Get the avaiable Toolbar Buttons
        /// </summary>
        /// <returns>a List of ToolbarButtons</returns>
        public static List<ToolbarButton> GetToolBarButtons()
        {
            // The catalogue is built once and then shared by every caller for the life of the
            // application domain; the lock lets only the first request build it.
            lock (ToolButtonsLock)
            {
                if (ToolButtons == null)
                {
                    ToolButtons = new List<ToolbarButton>();
                    ToolButtons.Add(new ToolbarButton(){ Key = "Ins Row", Group = ToolbarButtonType.GridButton, Icon = Ext.Net.Icon.TableRowInsert, Id = "btn_InsRow", Command = "Grid.InsertRows.Request", ToolTip = "click here to insert Rows into the Grid"});
                    ToolButtons.Add(new ToolbarButton(){ Key = "Del Row", Group = ToolbarButtonType.GridButton, Icon = Ext.Net.Icon.TableRowDelete, Id = "btn_DelRow", Command = "Grid.DeleteRows.Request", ToolTip = "click here to delete Rows from the Grid"});
                    ToolButtons.Add(new ToolbarButton(){ Key = "Spreadsheet", Group = ToolbarButtonType.GridButton, Icon = Icon.PageExcel, Id="btn_Excel", Command="export", ToolTip="click here to Export Grid Contents to Spreadsheet"});
                    ToolButtons.Add(new ToolbarButton(){ Key = "Client Print Table", Group=ToolbarButtonType.GridButton, Icon = Icon.Printer, Id="btn_PrintGrid", Command="Client Print Table", ToolTip="click here to Print Grid Contents"});
                    ToolButtons.Add(new ToolbarButton(){ Key = "Range Entry", Group=ToolbarButtonType.GridButton, Icon = Icon.PageGo, Id="btn_Range", Command="Range Entry", ToolTip="click here to Enter a specified range"});
                    ToolButtons.Add(new ToolbarButton(){ Key = "Switch Rows", Group=ToolbarButtonType.GridButton, Icon = Icon.TableRelationship, Id="btn_Switch", Command="Switch Rows", ToolTip="click here to Switch Rows in Grid"});                
                    ToolButtons.Add(new ToolbarButton(){ Key = "Server Print", Group=ToolbarButtonType.PrintButton, Icon = Icon.Report, Id="btn_SPrint", Command="Server Print", ToolTip="click here to print via the Server"});
                    ToolButtons.Add(new ToolbarButton(){ Key = "Client Print Form", Group=ToolbarButtonType.PrintButton, Icon = Icon.Report, Id="btn_Print", Command="Print Form", ToolTip="click here to print the Screen"});
                    ToolButtons.Add(new ToolbarButton(){ Key = "Refresh to End", Group = ToolbarButtonType.GridButton, Icon = Icon.TableRefresh, Id = "btn_RTE", Command = "Refresh to end", ToolTip = "click here to Refresh the Grid to the End"});
                    // This entry has no Id, so the Ext.Net button built from it receives an empty ID.
                    ToolButtons.Add(new ToolbarButton(){ Key = "File", Group=ToolbarButtonType.CommandButton, Icon = Icon.Save, Command = "ScreenFile", ToolTip = "click here to Save Changes"});
                    ToolButtons.Add(new ToolbarButton(){ Key = "Cancel", Group=ToolbarButtonType.CommandButton, Icon = Icon.Cancel, Id="btn_Close", Command = "ScreenExit", ToolTip = "click here to close"});
                    ToolButtons.Add(new ToolbarButton(){ Key = "Lookfor", Group = ToolbarButtonType.GridButton, Icon = Icon.ZoomHalf, Id = "btn_Lookfor", Command = "Lookfor", ToolTip = "click here to Search the Active Grid"});
                    ToolButtons.Add(new ToolbarButton(){ Key = "Clear Selection", Group = ToolbarButtonType.GridButton, Icon = Icon.TableDelete, Id = "btn_ClearGrid", Command = "Clear Selection", ToolTip = "click here to Clear the Current Grid Selection"});
                    ToolButtons.Add(new ToolbarButton(){ Key = "Select All", Group = ToolbarButtonType.GridButton, Icon = Icon.TableAdd, Id = "btn_SelectGrid", Command = "Select All", ToolTip = "click here to Select all Rows in the Current Grid"});
                    ToolButtons.Add(new ToolbarButton(){ Key = "Program Edit", Group = ToolbarButtonType.SpecialButton, Icon = Icon.TableEdit, Id = "btn_PE", Command = "Program Edit", ToolTip = "click here to Launch Program Editor"});
                    ToolButtons.Add(new ToolbarButton(){ Key = "Debug", Group = ToolbarButtonType.SpecialButton, Icon = Icon.Bug, Id = "btn_Debug", Command = "Debug", ToolTip = "click here to Launch Debugger"});
                    ToolButtons.Add(new ToolbarButton(){ Key = "Debug Toggle", Group = ToolbarButtonType.SpecialButton, Icon = Icon.BugSolid, Id = "btn_DebugToggle", Command = "Debug Toggle", ToolTip = "click here to Toggle the Debug Mode"});
                    ToolButtons.Add(new ToolbarButton(){ Key = "Reset", Group = ToolbarButtonType.CommandButton, Icon = Icon.Reload, Id = "btn_Reset", Command = "Reset", ToolTip = "click here to Reset the Screen"});
                    ToolButtons.Add(new ToolbarButton(){ Key = "Capture History", Group = ToolbarButtonType.CommandButton, Icon = Icon.TableRelationship, Id = "btn_CaptHist", Command = "Capt Hist", ToolTip = "click here to Capture History"});
                    ToolButtons.Add(new ToolbarButton(){ Key = "Grid Paste", Group = ToolbarButtonType.GridButton, Icon = Icon.TableMultiple, Id = "btn_GridPaste", Command = "Grid Paste", ToolTip = "click here to Grid Paste"});
                    ToolButtons.Add(new ToolbarButton() { Key = "ExportDoc", Group = ToolbarButtonType.ExportButton, Icon = Icon.PageWord, Id = "btn_ExportDoc", Command = "exportDoc", ToolTip = "click here to Export Contents to Document" });
                    ToolButtons.Add(new ToolbarButton() { Key = "F2", Group = ToolbarButtonType.FunctionButton, Icon = Icon.ArrowInout, Id = "btn_F2", Command = "Select/Drill", ToolTip = "click here to Select/Drill" });
                    ToolButtons.Add(new ToolbarButton() { Key = "F3", Group = ToolbarButtonType.FunctionButton, Icon = Icon.ArrowDown, Id = "btn_F3", Command = "Sub Enter", ToolTip = "click here to Sub Enter" });
                    ToolButtons.Add(new ToolbarButton() { Key = "F4", Group = ToolbarButtonType.FunctionButton, Icon = Icon.ArrowUp, Id = "btn_F4", Command = "Sub Screen", ToolTip = "click here to Sub Screen" });
               
                }
                return ToolButtons;
            }
         }

        /// <summary>
        /// Add a button to the toolbar
        /// </summary>
        /// <param name="button">The button to add</param>
        /// <param name="buttons">The buttons currently in use</param>
        public static void AddButton(string button, List<ToolbarButton> buttons)
        {
            List<ToolbarButton> toolbarButtons = GetToolBarButtons();
            // Keys are matched exactly, so a different case or spacing misses the catalogue and
            // creates a generic button instead.
            ToolbarButton foundButton = toolbarButtons.Find(m => m.Key == button);
            if (foundButton != null)
            {
                // A catalogue button is added only if no button with the same key is already in
                // the list, so repeated calls do not duplicate it.
                ToolbarButton foundCurrentButton = buttons.Find(m => m.Key == foundButton.Key);
                if(foundCurrentButton == null) 
                { 
                   // A copy of the catalogue button is added, so a later ChangeTip on this list
                   // changes this list alone.
                   buttons.Add((ToolbarButton)foundButton.MemberwiseClone());
                   return;
                }
            }
            else if (buttons.Find(m => m.Key == button) == null)
            {
                //Need to build a New Button
                buttons.Add(new ToolbarButton() { Key = button, Id = "btn_" + button, Group = ToolbarButtonType.OtherButton, Command = button, ToolTip = "click here to " + button, Icon = Icon.Add});
            }
        }

        /// <summary>
        /// Add a Group of Buttons to the Toolbar
        /// </summary>
        /// <param name="type">The Group/Type of Buttons to add</param>
        /// <param name="buttons">The buttons currently in use</param>
        public static void AddGroup(ToolbarButtonType type, List<ToolbarButton> buttons) 
        {
            List<ToolbarButton> toolbarButtons = GetToolBarButtons();
            // If any button of the group is already present, nothing is added, even when only part
            // of the group is there.
            int groupFound = buttons.FindAll(m => m.Group == type).Count;
            if(groupFound > 0) 
            { 
               return; 
            }
            List<ToolbarButton> foundButtons = toolbarButtons.FindAll(m => m.Group == type);

            foreach(ToolbarButton foundButton in foundButtons) { 
                buttons.Add((ToolbarButton)foundButton.MemberwiseClone());
            }
        }

        /// <summary>
        /// Change the ToolTip of a button
        /// </summary>
        /// <param name="key">a Unique Key to locate a button</param>
        /// <param name="toolTip">the new tooltip</param>
        /// <param name="buttons">The buttons currently in use</param>
        public static void ChangeTip(string key, string toolTip, List<ToolbarButton> buttons)
        {
            ToolbarButton foundButton = buttons.Find(m => m.Key == key);
            if (foundButton != null)
            {
                // The "click here to " prefix is added here, so callers pass only the action text.
                foundButton.ToolTip = "click here to " + toolTip;
            }
        }

        /// <summary>
        /// Build the Actual Toolbar from the List of ToolBarButtons for the current session
        /// </summary>
        /// <param name="returnBar">The Shell Toolbar that will be returned</param>
        /// <param name="buttons">The buttons in use, assembled with AddButton and AddGroup; the whole catalogue when null</param>
        /// <returns>A Finished Toolbar with all buttons</returns>
        public static Toolbar BuildBar(Toolbar returnBar, List<ToolbarButton> buttons = null)
        {
            // The group order here is the order shown on screen.
            List<ToolbarButton> toolButtons = buttons ?? GetToolBarButtons();
            AddToolbarGroup(returnBar, toolButtons, ToolbarButtonType.CommandButton, "Screen Actions", "screen");
            AddToolbarGroup(returnBar, toolButtons, ToolbarButtonType.FunctionButton, "Drill Actions", "drill");
            AddToolbarGroup(returnBar, toolButtons, ToolbarButtonType.GridButton, "Grid Actions", "grid");
            AddToolbarGroup(returnBar, toolButtons, ToolbarButtonType.ExportButton, "Export Actions", "export");
            AddToolbarGroup(returnBar, toolButtons, ToolbarButtonType.SpecialButton, "Special Functions", "special");
            AddToolbarGroup(returnBar, toolButtons, ToolbarButtonType.PrintButton, "Printing", "print");
            AddToolbarGroup(returnBar, toolButtons, ToolbarButtonType.OtherButton, "Other Actions", "other");
            return returnBar;
        }

        /// <summary>
        /// Add a Group of Buttons to the Toolbar
        /// </summary>
        /// <param name="bar">The Toolbar that is under consideration</param>
        /// <param name="buttons">The available Buttons</param>
        /// <param name="type">The type of button to add in from the buttons</param>
        /// <param name="title">Title of the button group</param>
        /// <param name="id">Id of the Toolbar the group of buttons will be added to</param>
        private static void AddToolbarGroup(Toolbar bar, List<ToolbarButton> buttons, ToolbarButtonType type, string title, string id)
        {
            List<ToolbarButton> foundButtons = buttons.FindAll(m => m.Group == type);
            // Groups with no buttons are skipped, so no empty ButtonGroup is added to the toolbar.
            if (foundButtons == null || foundButtons.Count == 0) { return; }
            // The group ID must match the strings UpdateToolbar looks up: "drill", "grid" and
            // "export".
            ButtonGroup buttonGroup = new ButtonGroup(){ Title = title, ID = id, MinWidth = 80 };
            Button newButton;
            foreach (ToolbarButton foundButton in foundButtons) { 
               newButton = new Button();
               newButton.ID = foundButton.Id;
               newButton.ToolTip = foundButton.ToolTip;
               newButton.Icon = foundButton.Icon;
               newButton.CommandName = foundButton.Command;
               buttonGroup.Items.Add(newButton);
            }
            bar.Items.Add(buttonGroup);
        }

        /// <summary>
        /// Update the Toolbar to reflect current conditions
        /// </summary>
        /// <param name="bar">The curren active Toolbar</param>
        /// <param name="component">Component that is active</param>
        public static void UpdateToolbar(Toolbar bar, IComponent component) { 
            // Function buttons are enabled when the active component lists them and disabled when it
            // does not.
            List<string> groupBarOptions = component.BarOptions;
            List<ToolbarButton> toolButtons = GetToolBarButtons();
            List<ToolbarButton> functionButtons = toolButtons.FindAll(m => m.Group == ToolbarButtonType.FunctionButton);
            foreach(ToolbarButton button in functionButtons ) {
                ButtonGroup drillGroup = (ButtonGroup)bar.Items.Find(m => m.ID == "drill");
                if(drillGroup != null) {
                  // Finding the drill group does not guarantee the button is in it; if it is
                  // missing, the cast result is null and Enable throws.
                  Button functionButton = (Button)drillGroup.Items.Find(n => n.ID == button.Id);
                  if(groupBarOptions.Contains(button.Key)) {
                    functionButton.Enable(true);
                  }else{
                    functionButton.Disable(true);
                  }
                }
            }
            //Check for a Grid and enable the Toolbar button
            ButtonGroup gridGroup = (ButtonGroup)bar.Items.Find(m => m.ID == "grid");
            if(gridGroup != null) {
                // The grid group is enabled only for the server Grid component and disabled for
                // every other component type.
                if(component is TalreFen.Core.Components.Server.Grid){
                    gridGroup.Enable(true);
                }else{
                    gridGroup.Disable(true);
                }
            }
            //Check for TextArea
            ButtonGroup exportGroup = (ButtonGroup)bar.Items.Find(m => m.ID == "export");
            if(exportGroup != null) { 
                // The export group is tied to TextArea components and disabled for all others.
                if(component is TalreFen.Core.Components.Server.TextArea) { 
                    exportGroup.Enable(true);
                }else{
                    exportGroup.Disable(true);
                }
            }
        }
    }
}
