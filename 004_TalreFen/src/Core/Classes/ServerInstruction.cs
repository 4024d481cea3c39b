/*
 * Turns a server reply into actions on an IPanelContainer, and drives the message boxes, status
 * bar and upload progress that those actions open. ParseResult breaks the reply into instructions
 * and tokens. It sends ScreenLoad to Container.BuildScreen and every other instruction through
 * InterpretCommand, which either passes an unknown command to the container or maps a known one to
 * a MessageType for Container.ShowMessage. ShowMessage picks a message box, prompt or progress bar
 * by type, and status types go through BuildStatusBarConfig. InProgress is shared by the
 * processing and upload progress boxes, and UploadFileName, UploadBytes and ServerBlockSize must
 * be set before the first TransferProgress so UpdateFileProgress can read the file in chunks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ext.Net;
using TalreFen.Core.Enums;
using TalreFen.Core.Interfaces;
using ZALLAFEN.Core.Engine.Utilities;
using System.IO;
using System.Drawing;

namespace TalreFen.Core.Classes {
	public class ServerInstruction {
		/// <summary>
		/// InterpretCommand handles the commands named here itself. Any other first token goes to
		/// Container.InterpretCommand, and the match is case-sensitive.
		/// </summary>
		public static List<string> commonCommands = new List<string> { "ExcelCSV", "Display", "UrlSave", "ImagesViewer", "ColourChooser", "Question", "Transfer", 
			"Message", "Status", "ErrStatus", "Err", "ScreenLoad", "UrlRetrieve", "ClientPaste", "GenSheet", "GenSheetRet", "PollDisplay", "ReConnect" };

		/// <summary>
		/// Holds the instructions not yet processed. After a ScreenLoad it keeps the ones that
		/// follow it, and it is the same list handed to BuildScreen.
		/// </summary>
		public List<string> instructions;

		public ServerInstruction(IPanelContainer parent) {
			Container = parent;
		}

		/// <summary>
		/// Each ParseResult resets this, then sets it when any processed instruction begins with
		/// Display or Status.
		/// </summary>
		public bool MoreDataToCome { get; set; }
		public IPanelContainer Container { get; set; }
		/// <summary>
		/// True while a progress box opened by ShowMessage is showing. The Progress and
		/// TransferProgress paths share it, so one box serves both.
		/// </summary>
		public bool InProgress { get; set; }

		public string UploadFileName { get; set; }
		/// <summary>
		/// Byte offset in UploadFileName where the next chunk starts. UpdateFileProgress advances
		/// it per chunk and leaves it as it is when the upload completes.
		/// </summary>
		public long UploadBytes { get; set; }
		public int ServerBlockSize { get; set; }

		/// <summary>
		/// Instructions are taken from the front of the list one at a time, and a failure in one is
		/// caught and added to the returned list so the rest still run. For example, with Message,
		/// ScreenLoad and Status instructions in that order, Message is interpreted, ScreenLoad
		/// goes to BuildScreen with a list holding only the Status one, and the loop stops, so
		/// MoreDataToCome stays false.
		/// </summary>
		public List<string> ParseResult(string data) {
			var errors = new List<string>();

			MoreDataToCome = false;

			instructions = Language.FormulateArray(data, 'þ').ToList(); // Screen Delimiter

			string command = string.Empty;

			while (instructions.Count > 0) {
				var instruction = instructions[0];
				instructions.RemoveAt(0);

				try {
					// This is tested on the raw instruction before it is split, so any instruction
					// text starting with these words counts.
					if (instruction.StartsWith("Display") || instruction.StartsWith("Status"))
						MoreDataToCome = true;

					var tokens = Language.FormulateArray(instruction, 'ý');
					// An instruction whose first token is empty is skipped without an error.
					if (tokens[0].Equals(string.Empty))
						continue;

					command = tokens[0];
					// BuildScreen takes over the remaining instructions, so the loop must stop
					// here rather than keep consuming them.
					if (command.Equals("ScreenLoad")) {
						Container.BuildScreen(instruction, instructions);
						break;
					} else {
						InterpretCommand(tokens);
					}
				}catch (Exception ex) {
					errors.Add(string.Format("Command:{0} - Error {1}", command, ex.Message));
				}
			}
			return errors;
		}

		public void InterpretCommand(string[] data) {
			if (!commonCommands.Contains(data[0])) {
				Container.InterpretCommand(data);
				return;
			}

			if (data[0].Equals("ColourChooser")) {
				return;
			}

			if (data[0].Equals("ImagesViewer")) {
				return;
			}

			if (data[0].Equals("GenSheet")) {
				return;
			}

			if (data[0].Equals("GenSheetRet")) {
				return;
			}

			if (data[0].Equals("ReConnect")) {
				return;
			}

			if (data[0].Equals("UrlSave")) {
				return;
			}

			if (data[0].Equals("ExcelCSV")) {
				return;
			}

			if (data[0].Equals("ClientPaste")) {
				return;
			}

			if (data[0].Equals("UrlRetrieve")) {
				return;
			}

			if (data[0].Equals("PollDisplay")) {
				return;
			}
			
			// Message commands go to the container's ShowMessage, not this class's, with the whole
			// token array. Display becomes Progress, Err becomes ErrorRevert, Message becomes
			// Info, ErrStatus becomes ErrorRevertStatus, Status becomes InfoStatus, Question stays
			// Question and Transfer becomes TransferProgress.
			if (data[0].Equals("Display")) {
				Container.ShowMessage(data, MessageType.Progress);
				return;
			}

			if (data[0].Equals("Err")) {
				Container.ShowMessage(data, MessageType.ErrorRevert);
				return;
			}

			if (data[0].Equals("Message")) {
				Container.ShowMessage(data, MessageType.Info);
				return;
			}

			if (data[0].Equals("ErrStatus")) {
				Container.ShowMessage(data, MessageType.ErrorRevertStatus);
				return;
			}

			if (data[0].Equals("Status")) {
				Container.ShowMessage(data, MessageType.InfoStatus);
				return;
			}

			if (data[0].Equals("Question")) {
				Container.ShowMessage(data, MessageType.Question);
				return;
			}

			if (data[0].Equals("Transfer")) {
				Container.ShowMessage(data, MessageType.TransferProgress);
				return;
			}
		}

		/// <summary>
		/// Error types take their text from data[1] and the info type from data[2]. For any other
		/// type, such as ClearStatus, the config stays empty and styleValue stays null before both
		/// go to Container.UpdateStatusBar.
		/// </summary>
		public void BuildStatusBarConfig(string[] data, MessageType type) {
			var config = new StatusBarStatusConfig();
			string styleValue = null;

			if (type == MessageType.ErrorRevertStatus || type == MessageType.ErrorStatus) {
				config.Icon = Ext.Net.Icon.Exclamation;
				config.Text = data[1];
				styleValue = "x-status-error-text";

				// data[3] is read only when there are at least four fields; an empty colour keeps
				// the error style class.
				if (data.Length > 3) {
					if (!data[3].Equals(string.Empty))
					styleValue = string.Format("color:{0}; font-weight:bold;", Functions.GetHTMLColor(Functions.GetColor(data[3], Color.Red)));
				}
			}
			if (type == MessageType.InfoStatus) {
				styleValue = "x-status-info-text";
				config.Icon = Ext.Net.Icon.Information;
				config.Text = data[2];

				// Unlike the error branch, any fourth field, even an empty one, replaces the info
				// class with an inline colour, with blue as the fallback passed to
				// Functions.GetColor.
				if (data.Length > 3)
					styleValue = string.Format("color:{0}", Functions.GetHTMLColor(Functions.GetColor(data[3], Color.Blue)));
			}

			Container.UpdateStatusBar(data, type, config, styleValue);
		}

		/// <summary>
		/// Each type returns after its own display, and 'ü' in the message text becomes an HTML
		/// line break. Question, Error, ErrorRevert and Info read the message from data[2], and
		/// ErrorUnique reads it from data[0].
		/// </summary>
		public void ShowMessage(string[] data, MessageType type) {
			if (type == MessageType.InfoStatus || type  == MessageType.ErrorStatus|| type == MessageType.ErrorRevertStatus || type == MessageType.ClearStatus) {
				BuildStatusBarConfig(data, type);
				return;
			}
			if (type == MessageType.Question) {
				// The prompt's default answer comes from data[4], and the client function
				// sendAnswer receives the reply.
				Ext.Net.X.Msg.Prompt("Question", data[2].Replace(Convert.ToString('ü'), "<br/>") , new JFunction { Fn = "sendAnswer" }, null, false, data[4]).Show();
				return;
			}

			if (type == MessageType.ErrorUnique) {
				var show = new MessageBoxConfig {
					Buttons = MessageBox.Button.OK,
					Icon = MessageBox.Icon.ERROR,
					Message = data[0].Replace(Convert.ToString('ü'), "<br/>"),
					Modal = true,
					Title = "Error"
				};
				Ext.Net.X.Msg.Show(show);
				return;
			}

			// Unlike ErrorUnique, these boxes call the client function sendAck when they close.
			if ((type == MessageType.Error) || (type == MessageType.ErrorRevert)) {
				var show = new MessageBoxConfig {
					Buttons = MessageBox.Button.OK,
					Icon = MessageBox.Icon.ERROR,
					Message = data[2].Replace(Convert.ToString('ü'), "<br/>"),
					Modal = true,
					Fn = new JFunction { Fn = "sendAck" },
					Title = "Error"
				};
				Ext.Net.X.Msg.Show(show);
				return;
			}
			
			if (type == MessageType.Info) {
				var show = new MessageBoxConfig {
					Buttons = MessageBox.Button.OK,
					Icon = MessageBox.Icon.INFO,
					Message = data[2].Replace(Convert.ToString('ü'), "<br/>"),
					Modal = true,
					Fn = new JFunction { Fn = "sendAck" },
					Title = "Information"
				};
				Ext.Net.X.Msg.Show(show);
				return;
			}

			if (type == MessageType.Progress) {
				// data[3] is a whole percentage, such as 40, which becomes 0.4 for the bar, and
				// Convert.ToInt32 throws on text that is not a number. A value of 100 with no box
				// open is ignored, so a job that is already finished never opens a box.
				var progress = Convert.ToInt32(data[3]);
				if (progress == 100 && !InProgress)
					return;

				if (!InProgress) {
					InProgress = true;
					Ext.Net.X.Msg.Show(new MessageBoxConfig {
						Title = "Please Wait",
						Message = "Processing...",
						ProgressText = data[2],
						Width = 500,
						Progress = true,
						Closable = false
					});
					Container.StartProgress(data);
				}
				// The bar takes a fraction from 0 to 1
				Ext.Net.X.Msg.UpdateProgress(progress / 100f, data[2]);
				// Reaching 100 clears InProgress, hides the box and tells the container, so the
				// next Display opens a fresh box.
				if (progress == 100) {
					InProgress = false;
					Ext.Net.X.Msg.Hide();
					Container.StopProgress(data);
				}
				return;
			}

			if (type == MessageType.TransferProgress) {
				if (!InProgress) {
					InProgress = true;
					Ext.Net.X.Msg.Show(new MessageBoxConfig {
						Title = "Please Wait",
						Message = "Uploading...",
						ProgressText = data[2],
						Width = 500,
						Progress = true,
						Closable = false
					});
				}
				UpdateFileProgress(data);
			}
		}

		/// <summary>
		/// Each call reopens the file, seeks to UploadBytes and reads up to ServerBlockSize
		/// characters. It then counts their bytes with the reader's encoding to move the offset.
		/// For example, a 10,000-byte ASCII file with a block of 4,096 sends TransferNext at 41%
		/// and at 82%. The third call reads 1,808 characters, reaches the file length and sends the
		/// closing chunk.
		/// </summary>
		public void UpdateFileProgress(string[] data) {
			// Get File Length - Compare progress - Update
			StreamReader reader = null;

			try {
				reader = new StreamReader(UploadFileName);
				var chars = new char[ServerBlockSize];
				if (UploadBytes > 0) {
					// Seeks by UploadBytes, the count of bytes that the characters read so far take.
					reader.BaseStream.Seek(UploadBytes, SeekOrigin.Begin);
					// Drops any characters the reader buffered before the seek, so the next Read
					// starts at the new position.
					reader.DiscardBufferedData();
				}
				var readChars = reader.Read(chars, 0, ServerBlockSize);
				var bytesLen = (new FileInfo(UploadFileName)).Length;
				var readLen = reader.CurrentEncoding.GetByteCount(chars, 0, readChars);

				// A read of nothing, such as with a ServerBlockSize of 0 or an offset at the end
				// of the file, also ends the upload.
				if (readLen + UploadBytes >= bytesLen || readChars <= 0) {
					Ext.Net.X.Msg.UpdateProgress(1, "Upload Complete.");
					string type = null;
					// The final chunk is sent as ClientPaste.Closed for file names starting with
					// clipboard, and as ExcelCSV.Closed otherwise.
					if (UploadFileName.StartsWith("clipboard"))
						type = "ClientPaste";
					else
						type = "ExcelCSV";

					Container.Communicate(type + ".Closed", new string(chars, 0, readChars));
					InProgress = false;
					Ext.Net.X.Msg.Hide();
				} else {
					UploadBytes += readLen;
					var percent = (float)UploadBytes / bytesLen * 100;
					Ext.Net.X.Msg.UpdateProgress(percent / 100, "Uploading File: " + Math.Round(percent) + "% complete.");

					// Only the characters read are sent, even when the read was short.
					Container.Communicate("TransferNext", new String(chars, 0, readChars));
				}
			} finally {
				if (reader != null) {
					reader.Close();
				}
			}

			// This runs after either branch. An exception from the file skips it and leaves
			// InProgress and the box as they were.
			Container.UpdateFileProgress(data);
		}

		public static string GetDefaultString(IComponent component) {
			var value = component.GetValue();
			// Notify_Always reports any non-null value, including empty; Notify_OnChange reports
			// only non-empty values; every other mode reports null.
			if ((component.FocusType == FocusNotify.Notify_Always && value != null) ||
				(component.FocusType == FocusNotify.Notify_OnChange && !string.IsNullOrEmpty(value)))
				return value;

			return null;
		}

		public static string GetCurrentFocusString(IComponent component) {
			return component.ServerId;
		}

		/// <summary>
		/// All three x-status classes are removed first, so at most one is left on the bar. A style
		/// starting with x-status is added as a class; anything else, such as the colour strings
		/// BuildStatusBarConfig builds, is applied as inline CSS. A null style keeps the current
		/// look, and a null config keeps the current text.
		/// </summary>
		public static void UpdateStatusBar(StatusBarStatusConfig config, StatusBar bar, string style) {
			if (style != null) {
				bar.RemoveCls("x-status-text");
				bar.RemoveCls("x-status-error-text");
				bar.RemoveCls("x-status-info-text");
				if (style.StartsWith("x-status")) {
					bar.AddCls(style);
				} else {
					bar.ApplyStyles(style);
				}
			}

			// Update Text Config
			if (config != null) {
				bar.SetStatus(config);
			}
		}
	}
}
