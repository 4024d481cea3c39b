/*
 * Static file-system helpers that tolerate files still held open. Deletes and source opens are
 * retried every 100 ms for up to 1001 attempts, after a forced garbage collection has let
 * finalizers release handles. CopyFile clears the destination through CleanupFiles before copying,
 * and RenameFile is that copy followed by the same cleanup of the source. The rest build temp and
 * common-data paths, grant directory access and hash a stream.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.AccessControl;
using System.Security.Principal;
using Microsoft.Win32;
using System.Threading;


namespace ZALLAFEN.Core.Engine.Utilities
{
    public class FileIO
    {
        public static void CleanupFiles(string[] files)
        {
            // Running finalizers first closes any unreferenced streams in this process that still
            // hold the files open.
            GC.Collect();
            GC.WaitForPendingFinalizers();

            foreach (string file in files)
            {
                if (file != null)
                {
                    if (File.Exists(file))
                    {
                        // Allows up to 1001 tries with a 100 ms pause after each one, about 100
                        // seconds in all. A delete that leaves no file breaks out before the
                        // pause. Null entries and missing files are skipped.
                        for (int i = 0; i <= 1000; i++)
                        {
                            try
                            {
                                File.Delete(file);

                                if (File.Exists(file) == false)
                                {
                                    break;
                                }
                            }
                            catch (Exception)
                            {
                                // Only the exception from the last try (i = 1000) escapes; earlier
                                // ones are swallowed so the loop can retry.
                                if (i + 1 > 1000)
                                {
                                    throw;
                                }

                                //else wait 100 ms to try agains.
                            }

                            Thread.Sleep(100);
                        }
                    }
                }
            }
        }
        /// <summary>
        ///continue calling until you get an exception to delete the directory tree
        /// </summary>
        /// <param name="dirName"></param>
        public static void DeleteDirectory(string dirName)
        {

            // Subdirectories go first, so each directory is empty when Directory.Delete runs. Any
            // failure anywhere is swallowed, which can leave part of the tree in place with no
            // error reported.
            try
            {
                GC.Collect();
                GC.WaitForPendingFinalizers();

                if (System.IO.Directory.Exists(dirName))
                {
                    //delete the sub directories
                    foreach (string subDirectory in System.IO.Directory.GetDirectories(dirName))
                        DeleteDirectory(subDirectory);

                    //delete all the files
                    foreach (string file in System.IO.Directory.GetFiles(dirName))
                        System.IO.File.Delete(file);

                    //finally delete the directory itself
                    System.IO.Directory.Delete(dirName);

                }
            }
            catch { }

        }

        public static void CheckDirectoryPermission(string directory, bool onCreate)
        {
            // A missing directory is created and gets the rule whatever onCreate is. An existing
            // directory gets the rule only when onCreate is true.
            bool addPermissions = true;

            if (System.IO.Directory.Exists(directory))
            {
                if (onCreate == false)
                {
                    addPermissions = false;
                }
            }
            else
            {
                System.IO.Directory.CreateDirectory(directory);
            }

            if (addPermissions)
            {
                DirectorySecurity dirSecurity = System.IO.Directory.GetAccessControl(directory);
                // Adds a full-control allow rule for the current Windows user to the directory's
                // existing rules.
                dirSecurity.AddAccessRule(new FileSystemAccessRule(WindowsIdentity.GetCurrent().User, FileSystemRights.FullControl, AccessControlType.Allow));
                System.IO.Directory.SetAccessControl(directory, dirSecurity);
            }
        }



        /// <summary>
        /// Not atomic: if the copy throws, the source stays, and if the final delete still fails
        /// after its retries, both files exist.
        /// </summary>
        public static void RenameFile(string sourceFile, string destFile)
        {
            CopyFile(sourceFile, destFile);

            FileIO.CleanupFiles(new string[] { sourceFile });

        }

        public static void CopyFile(string sourceFile, string destFile)
        {
            // The destination is deleted first, with retries, so the Create below starts from no
            // file.
            FileIO.CleanupFiles(new string[] { destFile });

            System.IO.FileStream src = null;
            System.IO.FileStream dest = null;

            try
            {
                //We only need to use FileStream here, otherwise File.ReadBytes would have worked
                var i = 0;

                // After the loop, i is the index of the try that opened the file, or 1001 if none
                // did; the check below relies on this.
                for (; i <= 1000; i++)
                {
                    try
                    {
                        src = new System.IO.FileStream(sourceFile, System.IO.FileMode.Open, System.IO.FileAccess.Read);
                        break;
                    }
                    catch
                    {
                    }

                    Thread.Sleep(100);
                }


                if (i <= 1000)
                {
                    dest = new System.IO.FileStream(destFile, System.IO.FileMode.Create, System.IO.FileAccess.Write);
                    int len = 0;
                    // Copies in 2048-byte chunks until Read returns 0 at the end of the file.
                    byte[] b = new byte[2048];

                    while (true)
                    {
                        len = src.Read(b, 0, b.Length);

                        if (len <= 0)
                            break;

                        dest.Write(b, 0, len);
                    }

                    src.Close();
                    // Setting the fields to null after closing keeps the finally block from
                    // closing them again.
                    src = null;

                    dest.Close();
                    dest = null;
                }
                else
                {
                    throw new Exception("Unable to open " + sourceFile);
                }
            }
            catch (Exception e)
            {
                // Every failure, including the open failure above, is rewrapped, giving for
                // example "Unable to copy files - Unable to open " followed by the path.
                throw new Exception("Unable to copy files - " + e.Message);
            }
            finally
            {
                if (src != null) { src.Close(); }
                if (dest != null) { dest.Close(); }
            }

        }

        public static string GetTempFile(string dirName)
        {
            String tempPath = System.IO.Path.GetTempPath();

            if (dirName != null)
            {
                // Only null skips the subfolder; an empty name still appends separators.
                // GetTempPath already ends with a separator, so a subfolder "reports" gives a path
                // ending "Temp\\reports\".
                tempPath += "\\" + dirName + "\\";
            }

            if (!System.IO.Directory.Exists(tempPath))
            {
                System.IO.Directory.CreateDirectory(tempPath);
            }

            // Only the name is wanted: the empty file that GetTempFileName makes is removed
            string tempFile = System.IO.Path.GetTempFileName();
            // The name comes from the system temp folder, not the subfolder, so the returned path
            // names a file that does not exist yet, such as "Temp\\reports\\tmpA1.tmp".
            System.IO.File.Delete(tempFile);

            return tempPath + "\\" + Path.GetFileName(tempFile);
        }

        public static string GetCommonPath(string appendPath)
        {
            string root = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);

            // Null or empty appendPath returns the folder with no trailing separator; "App"
            // instead gives the folder plus "\App\".
            if (!String.IsNullOrEmpty(appendPath))
            {
                root += "\\" + appendPath + "\\";
            }

            return root;
        }

        /// <summary>
        /// Hashes from the stream's current position to its end and leaves the stream open at the
        /// end. The result is 16 bytes written as 47 characters of uppercase hex pairs joined by
        /// dashes.
        /// </summary>
        public static string CalcFileHash(Stream fs)
        {
            // Initialize a new MD5 hash provider.
            MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();

            // Hash the contents of the stream.
            byte[] hash = md5.ComputeHash(fs);

            // BitConverter returns the hash as dash-separated hex.
            return BitConverter.ToString(hash);
        }
    }
}
