using System;
using System.Collections.Generic;
using System.Linq;

using Ext.Net;

using TalreFen.Core.Classes;
using TalreFen.Core.Components.Server;
using TalreFen.Core.Enums;

namespace TalreFen.Core.Interfaces
{
    public interface IPanelContainer
    {
        /// <summary>
        /// The Server Instruction used to Communicate
        /// </summary>
        ServerInstruction Instruction
        {
            // The instruction object holds the panel's link to the server.
            get;
            set;
        }

        /// <summary>
        /// This Property is used for Gridded Menu Item Windows in connection to ,Gridded built Screens
        /// </summary>
        String DialogCode
        {
            // Applies only to gridded menu item windows. Other panels can leave it unset.
            get;
            set;
        }
        
        /// <summary>
        /// Interpret the Data from UVnasty based on the Command
        /// </summary>
        /// <param name="data"></param>
        void InterpretCommand(String[] data);
        
        /// <summary>
        /// Build the Screen based on the given String
        /// </summary>
        /// <param name="loadString">Load String</param>
        /// <param name="postInstructions">Post Instructions</param>
        void BuildScreen(String loadString, List<String> postInstructions);
        
        /// <summary>
        /// Method to Communicate with the UVnasty Server
        /// </summary>
        /// <param name="command"></param>
        /// <param name="data"></param>
        void Communicate(String command, String data);
        
        /// <summary>
        /// Parse the Data from the UV Server
        /// </summary>
        /// <param name="data">Data till be Broken Down</param>
        void ParseResult(String data);
        
        /// <summary>
        /// Show a Massage to the Client
        /// </summary>
        /// <param name="data">Array of Strings that contain the Message</param>
        /// <param name="type">The Message Type</param>
        void ShowMessage(String[] data, MessageType type);
        
        /// <summary>
        /// Update the Status Bar
        /// </summary>
        /// <param name="data">Data to Update Status Bar With</param>
        /// <param name="type">Message Type</param>
        /// <param name="config">Config</param>
        /// <param name="style">Style's Name to Use</param>
        void UpdateStatusBar(String[] data, MessageType type, StatusBarStatusConfig config, String style);
        
        /// <summary>
        /// Start a Progress Bar - Used for File Uploads, Server Data etc
        /// </summary>
        /// <param name="file">File to Update (For Identifier On Client-side)</param>
        /// <param name="data">Data Sent from UV Server</param>
        void StartFileProgress(String file, String[] data);
        
        /// <summary>
        /// Update a Progress Bar - Used with File Uploads, Server Data etc
        /// </summary>
        /// <param name="data">Data Sent From the UV Server</param>
        void UpdateFileProgress(String[] data);
        
        /// <summary>
        /// Start a Progress Bar - Usually used with Server Data
        /// </summary>
        /// <param name="data">Data sent from the Client</param>
        void StartProgress(String[] data);
        
        /// <summary>
        /// Destroy a Progress Bar - Usually used with Server Data
        /// </summary>
        /// <param name="data">Data sent from Client</param>
        void StopProgress(String[] data);
    }
}
