/*
 * Opens one UniObjects session in the constructor and keeps it in uvSession. Up to four numbered
 * slots, each holding a file, a record and a subroutine, hang off that session, and each slot
 * works on its own. Calls on a slot must come in order: openFileN before readRecordN, because
 * readRecordN reads through uvFileN. Results are stored in the public fields rather than returned,
 * so callers read uvRecordN after a read. disconnect releases locks, closes and disposes the files
 * and subroutines, then closes the session; getHostPort is a separate registry lookup that uses
 * none of this state.
 */
using System;
using Microsoft.Win32;
using IBMU2.UODOTNET;
using System.IO;

namespace ZALLAFEN.UV.Engine
{
	public class UniObjectsConnect
	{
		public UniSession uvSession = null;
		public UniSubroutine uvSubroutine = null;
		public UniSubroutine uvSubroutine2 = null;
		public UniSubroutine uvSubroutine3 = null;
		public UniSubroutine uvSubroutine4 = null;

		public UniFile uvFile = null;
		public UniFile uvFile2 = null;
		public UniFile uvFile3 = null;
		public UniFile uvFile4 = null;

		public UniDynArray uvRecord = null;
		public UniDynArray uvRecord2 = null;
		public UniDynArray uvRecord3 = null;
		public UniDynArray uvRecord4 = null;

		/// <summary>
		/// Packs the five arguments into a UniObjectsConnectInfo and calls the other constructor,
		/// so both paths open the session the same way.
		/// </summary>
		public UniObjectsConnect(string host, string user, string password, string account, int port)
			: this(new UniObjectsConnectInfo { Host = host, Port = port, Account = account, Password = password, User = user })
		{
		}

		public UniObjectsConnect(UniObjectsConnectInfo info)
		{
			// A Port of 0, which is the int default when none is set, selects the OpenSession
			// overload that takes no port.
			if (info.Port != 0)
				uvSession = UniObjects.OpenSession(info.Host, info.Port, info.User, info.Password, info.Account, "uvcs");
			else
			{
				uvSession = UniObjects.OpenSession(info.Host, info.User, info.Password, info.Account, "uvcs");
			}
		}

		#region File1

		public void openFile1(string filename, bool lockFile)
		{
			// Closes any file still open in this slot before replacing it; a null slot or an
			// already closed file is skipped.
			if (uvFile != null && uvFile.IsFileOpen)
			{
				uvFile.Close();
			}
			uvFile = uvSession.CreateUniFile(filename);

			// Both strategies are set to 1 only when lockFile is true; otherwise the new UniFile
			// keeps its own settings.
			if (lockFile)
			{
				uvFile.UniFileLockStrategy = 1;
				uvFile.UniFileReleaseStrategy = 1;
			}
		}

		public void readRecord1(string id)
		{
			// Each read overwrites uvRecord, so only the latest record stays reachable here.
			uvRecord = uvFile.Read(id);
		}

		public void setupSub1(string subName, int parms)
		{
			// parms is passed as the subroutine's argument count; a later call replaces the object
			// held in uvSubroutine.
			uvSubroutine = uvSession.CreateUniSubroutine(subName, parms);
		}

		#endregion

		#region File2

		public void openFile2(string filename, bool lockFile)
		{
			if (uvFile2 != null && uvFile2.IsFileOpen)
			{
				uvFile2.Close();
			}
			uvFile2 = uvSession.CreateUniFile(filename);

			if (lockFile)
			{
				uvFile2.UniFileLockStrategy = 1;
				uvFile2.UniFileReleaseStrategy = 1;
			}
		}

		public void readRecord2(string id)
		{
			uvRecord2 = uvFile2.Read(id);
		}

		public void setupSub2(string subName, int parms)
		{
			uvSubroutine2 = uvSession.CreateUniSubroutine(subName, parms);
		}

		#endregion

		#region File3

		public void openFile3(string filename, bool lockFile)
		{
			if (uvFile3 != null && uvFile3.IsFileOpen)
			{
				uvFile3.Close();
			}
			uvFile3 = uvSession.CreateUniFile(filename);

			if (lockFile)
			{
				uvFile3.UniFileLockStrategy = 1;
				uvFile3.UniFileReleaseStrategy = 1;
			}
		}

		public void readRecord3(string id)
		{
			uvRecord3 = uvFile3.Read(id);
		}

		public void setupSub3(string subName, int parms)
		{
			uvSubroutine3 = uvSession.CreateUniSubroutine(subName, parms);
		}

		#endregion

		#region File4

		public void openFile4(string filename, bool lockFile)
		{
			if (uvFile4 != null && uvFile4.IsFileOpen)
			{
				uvFile4.Close();
			}
			uvFile4 = uvSession.CreateUniFile(filename);

			if (lockFile)
			{
				uvFile4.UniFileLockStrategy = 1;
				uvFile4.UniFileReleaseStrategy = 1;
			}
		}

		public void readRecord4(string id)
		{
			uvRecord4 = uvFile4.Read(id);
		}

		public void setupSub4(string subName, int parms)
		{
			uvSubroutine4 = uvSession.CreateUniSubroutine(subName, parms);
		}

		#endregion

		public void disconnect()
		{
			try
			{
				#region Unidata File Clean-Up

				if (uvFile != null)
				{
					// Short-circuit order matters: IsRecordLocked is asked only when the file
					// holds a non-empty RecordID.
					if (!uvFile.RecordID.Equals(String.Empty) && uvFile.IsRecordLocked())
					{
						uvFile.UnlockRecord();
					}
					if (uvFile.IsFileOpen)
					{
						// A failing Close is swallowed so that Dispose still runs and the slot is
						// still cleared.
						try
						{
							uvFile.Close();
						}
						catch
						{
						}
					}
					uvFile.Dispose();
					uvFile = null;
				}
				if (uvFile2 != null)
				{
					if (!uvFile2.RecordID.Equals(String.Empty) && uvFile2.IsRecordLocked())
					{
						uvFile2.UnlockRecord();
					}
					if (uvFile2.IsFileOpen)
					{
						try
						{
							uvFile2.Close();
						}
						catch
						{
						}
					}
					uvFile2.Dispose();
					uvFile2 = null;
				}
				if (uvFile3 != null)
				{
					if (!uvFile3.RecordID.Equals(String.Empty) && uvFile3.IsRecordLocked())
					{
						uvFile3.UnlockRecord();
					}
					if (uvFile3.IsFileOpen)
					{
						try
						{
							uvFile3.Close();
						}
						catch
						{
						}
					}
					uvFile3.Dispose();
					uvFile3 = null;
				}
				if (uvFile4 != null)
				{
					if (!uvFile4.RecordID.Equals(String.Empty) && uvFile4.IsRecordLocked())
					{
						uvFile4.UnlockRecord();
					}
					if (uvFile4.IsFileOpen)
					{
						try
						{
							uvFile4.Close();
						}
						catch
						{
						}
					}
					uvFile4.Dispose();
					uvFile4 = null;
				}

				// Subroutines are disposed only after all four files; an exception during file
				// clean-up jumps to the catch and skips them.
				if (uvSubroutine != null)
				{
					uvSubroutine.Dispose();
					uvSubroutine = null;
				}
				if (uvSubroutine2 != null)
				{
					uvSubroutine2.Dispose();
					uvSubroutine2 = null;
				}
				if (uvSubroutine3 != null)
				{
					uvSubroutine3.Dispose();
					uvSubroutine3 = null;
				}
				if (uvSubroutine4 != null)
				{
					uvSubroutine4.Dispose();
					uvSubroutine4 = null;
				}
				#endregion
			}
			catch (Exception e)
			{
                // Clean-up errors are printed to the console and not rethrown.
                Console.WriteLine("UV - " + e.Message);
			}
			finally
			{
				// Close the session.
				if (uvSession != null && uvSession.IsActive)
				{
					// Sits in finally, so an active session is closed even after a clean-up error;
					// uvSession itself is left set.
					UniObjects.CloseSession(uvSession);
				}
			}
		}

		/// <summary>Method to get location of server</summary>
		public string getHostPort(string hostName)
		{
			// Declared outside the try so that finally can close it.
			RegistryKey uvKey = null;
			try
			{
                // Opens the key for reading alone; a missing key makes uvKey null and GetValue
                // throws, which ends in a null return.
                uvKey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\ZALLAFEN\\UONetPorts\\");
				Object objVal = uvKey.GetValue(hostName);
				// A key that exists but has no value for hostName gives null, the same result as
				// an error.
				if (objVal == null) {
					return null;
				}
				return Convert.ToString(objVal);
			}
			catch (Exception e)
			{
                Console.WriteLine(e.Message);
                Console.WriteLine(e.StackTrace);
				// Any exception ends in null after its message and stack trace are printed.
				return null;
			}
			finally
			{
				if (uvKey != null)
				{
					uvKey.Close();
				}
			}
		}
	}
}
