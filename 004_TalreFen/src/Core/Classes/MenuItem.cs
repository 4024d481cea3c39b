using System;
using System.Collections.Generic;
using System.Linq;
using TalreFen.Core.Enums;
using ZALLAFEN.Core.Engine.Utilities;

namespace TalreFen.Core.Classes
{
    /// <summary>
    /// The MenuItem Class represents the a single item on the Menu
    /// </summary>
    public class MenuItem
    {
        /// <summary>
        /// Basic Constructor
        /// </summary>
        public MenuItem()
        {
        }

        /// <summary>
        /// A Parameterized Constructor -- builds a complete MenuItem from the passed information
        /// </summary>
        /// <param name="title">What will the Title of the Item be</param>
        /// <param name="menuType">The type of item this is "P" - Program, "M" - Menu/Directory, "S" - Screen</param>
        /// <param name="menuAction">The action to perform if someone clicks on the menu option</param>
        public MenuItem(string title, string menuType, string menuAction)
        {
            // The type code is compared case-insensitively, so "s" and "S" both give a Screen; "L"
            // is also treated as a Screen, and any code not listed stays MenuType.Other.
            Title = title;
            Action = menuAction;
            Type = MenuType.Other;
            if(menuType.ToUpper().Equals("S") || menuType.ToUpper().Equals("L"))
            {
                Type = MenuType.Screen;
            }
            if(menuType.ToUpper().Equals("P"))
            {
                Type = MenuType.Program;
            }
            if(menuType.ToUpper().Equals("M"))
            {
                Type = MenuType.Folder;
            }
            // Every item built here starts with an empty child list, so BuildMenu can insert into
            // SubItems without a null check.
            SubItems = new List<MenuItem>();
        }

        /// <summary>
        /// The title of the menu item
        /// </summary>
        public string Title 
        { 
           get;
           set;    
        }

        /// <summary>
        /// The action (command line) to of the menu item
        /// </summary>
        public string Action
        {
            get;
            set;
        }

        /// <summary>
        /// The type of item "Root", "P" - Program, "M" - Menu/Directory, "S" - Screen
        /// </summary>
        public MenuType Type
        {
            get;
            set;
        }

        /// <summary>
        /// The Sub Items contained within this menu item
        /// </summary>
        public List<MenuItem> SubItems
        {
            get;
            set;
        }

        /// <summary>
        /// The parent of this MenuItem
        /// </summary>
        public MenuItem Parent
        {
            get;
            set;
        }

        /// <summary>
        /// Build a Menu from a data string array
        /// </summary>
        /// <param name="data">A list of strings (a DVm data array)</param>
        public static MenuItem BuildMenu(string[] data)
        {
            //Create a Root Item
            MenuItem menu = new MenuItem() { Title = "Unique", Type = MenuType.Root, SubItems = new List<MenuItem>() };
            //Loop through all the levels. Each level is the number of items deep - the first 3 entries.
            for(int i = 1; i < 8; i++)
            {
                //Loop through each entry in the data array
                for (int j = 2; j < data.Length; j++) 
                {
                    //Turn the data string into an Array
                    string[] part = Language.FormulateArray(data[j], Functions.SVM, 3);
                    //Calculate Depth
                    int Depth = part.Length - 4;
                    //Is there a menu item at the depth currently being processed
                    if (Depth == i)
                    {
                        // The action becomes the chain of positions from the root, joined by
                        // character 252, followed by the item's own position, type and command
                        // separated by character 253.
                        string action = string.Empty;
                        //Start at the root item
                        MenuItem parent = menu;
                        //If this is not the first level
                        if (i > 0)
                        {
                            //Add the First Entry to the Action String
                            action += part[3];
                        }
                        
                        //Go down the Tree of Sub Menus to the Parent
                        if(!part[3].Equals("0")) 
                        {
                            // A first index of "0" keeps the root as parent; any other value
                            // selects that child of the root, so the level above must already hold
                            // at least that many entries.
                            parent = menu.SubItems[Convert.ToInt32(part[3])];
                        }
                        // The loop stops before the last field, which is the item's own position
                        // rather than a step towards its parent.
                        for (int pickerIndex = 4; pickerIndex < part.Length - 1; pickerIndex++)
                        {
                            action += Functions.SVM + part[pickerIndex];
                            parent = parent.SubItems[Convert.ToInt32(part[pickerIndex])];
                        }
                        MenuItem newOption = null;
                        //Is this a Sub Menu
                        if(part[1].Equals("m"))
                        {
                           newOption = new MenuItem(part[0], part[1], part[2]);
                           newOption.Parent = parent;
                        }else{
                           // Example: fields "Orders", "s", "ORD", "2", "1" produce "2", char 252,
                           // "1", char 253, "s", char 253, "ORD", and then the parent commands are
                           // appended.
                           action += Functions.SVM + part[part.Length - 1] + Functions.VM + part[1] + Functions.VM + part[2];
                           newOption = new MenuItem(part[0], part[1], action);
                           newOption.Parent = parent;
                           newOption.Action += CalcParentAction(parent);
                        }
                        //Insert into the menu
                        parent.SubItems.Insert(Convert.ToInt32(part[part.Length - 1]), newOption); 
                    }
                }
            }
            return menu;
        }

        /// <summary>
        /// Calculate the Parent Commands that will have to occur
        /// </summary>
        /// <param name="parentItem">The parent MenuItem currently under consideration</param>
        /// <returns>the parent command string</returns>
        public static string CalcParentAction(MenuItem parentItem)
        {
            string retVal = string.Empty;
            // The walk goes up to the root, adding each ancestor's action as it goes and ending
            // with "Start" for the root; a folder with an empty Action adds nothing.
            if(parentItem.Type == MenuType.Root)
            {
                retVal += Functions.SVM + "Start";
            }else if (!string.IsNullOrEmpty(parentItem.Action)){
                retVal += Functions.SVM + parentItem.Action;
            }
            if(parentItem.Parent != null) 
            {
                retVal += CalcParentAction(parentItem.Parent);
            }
            return retVal;
        }

    }
}
