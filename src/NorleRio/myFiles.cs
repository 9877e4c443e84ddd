/*
 * Wraps common System.IO file and directory calls so that most failures are swallowed and show up
 * only in the return value: false, null, an empty array or an unchanged path. myFile adds moving
 * or backing up a file to the first free numbered name. myDirectory adds creating a directory with
 * access rules for Administrators and IIS_WPG, or adding the IIS_WPG rule to one that already
 * exists. Callers cannot learn why an operation failed, so they must check results rather than
 * assume success.
 */
using System;
using System.Text;
using System.IO;
using System.Security.AccessControl;
namespace NorleRio
{
    public static class myFile
    {

        public static void WriteAllText(string file, string data, Encoding enc) {
            try {
                File.WriteAllText(file, data, enc);
            } catch {
            }
        }

        /// <summary>
        /// Returns false both for a missing file and when the check throws.
        /// </summary>
        public static bool Exists(String Filename) {
            return Exists(Filename, false);
        }

        public static bool Exists(String Filename, bool showMsg) {
            bool result = false;
            try {
                result = File.Exists(Filename);
            }
            catch {
            }
            return result;
        }

        /// <summary>
        /// A failed delete is silent, so callers that depend on the removal must check Exists
        /// afterwards.
        /// </summary>
        public static void Delete(String Filename) {
            Delete(Filename, false);
        }

        public static void Delete(String Filename, bool showMsg) {
            try {
                File.Delete(Filename);
            }
            catch {
            }
        }

        public static void Move(string fFilename, string tFilename) {
            Move(fFilename, tFilename, false, false);
        }

        public static string Move(string fFilename, string tFilename, bool mkUnique) {
            return Move(fFilename, tFilename, mkUnique, false);
        }

        /// <summary>
        /// With mkUnique, _1, _2 and so on are appended to the original base name until a free name
        /// is found: report.txt becomes report_1.txt, then report_2.txt, never report_1_1.txt. The
        /// chosen name is returned even if the move itself failed.
        /// </summary>
        public static string Move(string fFilename, string tFilename, bool mkUnique, bool overwrite) {
            if (mkUnique) {
                int i = 1;
                string FnWO = Path.GetFileNameWithoutExtension(tFilename);
                while (Exists(tFilename)) {
                    tFilename = Path.GetDirectoryName(tFilename) + "\\" + FnWO + "_" + (i++) + Path.GetExtension(tFilename);
                }
            }
            try {
                // An existing target is deleted first only when overwrite is set; otherwise
                // File.Move throws on an existing target and that exception is swallowed.
                if(overwrite && System.IO.File.Exists(tFilename)) System.IO.File.Delete(tFilename);
                System.IO.File.Move(fFilename, tFilename);
            }
            catch { }
            return tFilename;
        }

        /// <summary>
        /// Overwrites dest and returns false on any failure.
        /// </summary>
        public static bool Copy(string src, string dest) {
            bool result = true;
            try {
                File.Copy(src, dest, true);
            }
            catch {
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Copies an existing file to the first free numbered name beside it (data.xml to
        /// data_1.xml, or to data_2.xml if that exists) and returns that name. A missing source
        /// returns the original name unchanged, and a failed copy still returns the numbered name,
        /// so the result alone does not prove a backup exists.
        /// </summary>
        public static string BackUp(string fFilename) {
            string tFilename = fFilename;
            try {
                if (Exists(tFilename)) {
                    int i = 1;
                    string FnWO = Path.GetFileNameWithoutExtension(tFilename);
                    while (Exists(tFilename)) {
                        tFilename = Path.GetDirectoryName(tFilename) + "\\" + FnWO + "_" + (i++) + Path.GetExtension(tFilename);
                    }
                    File.Copy(fFilename, tFilename);
                }
            }
            catch { }
            return tFilename;
        }

        /// <summary>
        /// Returns null on failure; on success the caller owns the open stream and must dispose it.
        /// </summary>
        public static FileStream Create(String Filename) {
            FileStream result = null;
            try {
                result = File.Create(Filename);
            }
            catch {
            }
            return result;
        }
    }


    public static class myDirectory
    {
        public static bool Exists(string DirectoryName) {
            bool ok = false;
            try {
                ok = Directory.Exists(DirectoryName);
            }
            catch {
            }
            return ok;
        }

        public static void Delete(string DirectoryName) {
            try {
                Directory.Delete(DirectoryName);
            }
            catch {
            }
        }

        /// <summary>
        /// Returns an empty array rather than throwing when listing fails.
        /// </summary>
        public static string[] GetFiles(string path) {
            string[] result = new string[0];
            try {
                result = Directory.GetFiles(path);
            }
            catch {
            }
            return result;
        }

		// [0] is directory
		// [1] is searchPattern
		public static string[] GetFiles(string path, string searchPattern)
		{
			string[] result = new string[0];
			try
			{
				result = Directory.GetFiles(path, searchPattern);
			}
			catch { } 
			return result;
		}

        /// <summary>
        /// Returns null on failure; for a directory that already exists, Directory.CreateDirectory
        /// succeeds and returns it.
        /// </summary>
        public static DirectoryInfo Create(string DirectoryName) {
            DirectoryInfo result = null;
            try {
                result = Directory.CreateDirectory(DirectoryName);
            }
            catch {
            }
            return result;
        }

        public static DirectoryInfo Create(string DirectoryName, DirectorySecurity di) {
            DirectoryInfo result = null;
            try {
                result = Directory.CreateDirectory(DirectoryName, di);
            }
            catch {
            }
            return result;
        }

        public static DirectoryInfo CreateDirectory(string DirectoryName, DirectorySecurity di) {
            return (Create(DirectoryName, di));
        }

        public static DirectoryInfo CreateDirectory(string DirectoryName) {
            return (Create(DirectoryName));
        }

        /// <summary>
        /// Adds a Modify rule for IIS_WPG that is inherited by subdirectories and files. If adding
        /// the rule fails, the descriptor is returned unchanged.
        /// </summary>
        private static DirectorySecurity addASPNet(System.Security.AccessControl.DirectorySecurity ds) {
            // Add the FileSystemAccessRule to the security settings. 
            try {
                ds.AddAccessRule(new FileSystemAccessRule(@"IIS_WPG", FileSystemRights.Modify, InheritanceFlags.ContainerInherit |
                                                                InheritanceFlags.ObjectInherit, PropagationFlags.None, AccessControlType.Allow));
            }
            catch {
            }
            return ds;
        }

        /// <summary>
        /// Reading the current access control sits outside the try, so a missing directory throws
        /// to the caller; only applying the updated rules is silenced.
        /// </summary>
        public static void addASPNet(string DirectoryName) {
            DirectorySecurity ds = Directory.GetAccessControl(DirectoryName);
            ds = addASPNet(ds);
            try {
                Directory.SetAccessControl(DirectoryName, ds);
            }
            catch {
            }
        }

        // Create a directory and make it writeable
        // Return a directoryInfo or
        // null if error encountered
        public static DirectoryInfo MakeWriteableDir(string DirectoryName) {
            // A new directory is created with both rules already in its descriptor, while an
            // existing one keeps its rules and only gains the IIS_WPG rule. Any exception,
            // including one from reading the existing permissions, yields null.
            DirectoryInfo result = null;
            try {
                if (!Exists(DirectoryName)) { 
                    DirectorySecurity dirSec = new DirectorySecurity();
             
                    // Add administrators all rights.
                    try {
                        dirSec.AddAccessRule(new FileSystemAccessRule(@"Administrators", FileSystemRights.FullControl,
                                                                   InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit, PropagationFlags.None, AccessControlType.Allow));
                    } catch {
                    }
                    // Now write IIS_WPG into the directory
                    result = CreateDirectory(DirectoryName, addASPNet(dirSec));
                } else {
                    // Directory Exists so just set permisions
                    addASPNet(DirectoryName);
                    // This is returned even if setting the rule failed, so a non-null result does
                    // not prove the directory is writeable.
                    result = new DirectoryInfo(DirectoryName);
                }
            } catch {
            }
           return result;
        }
    } // end of myDirectory
}
