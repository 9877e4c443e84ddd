/*
 * Buffers timestamped log lines in memory and appends them to a text file when the buffer reaches
 * maxItems, when a Flush overload is called, or when the object is finalized. Each constructor
 * sets the naming and overwrite options and then calls startMessL, which resolves the path and
 * picks the file to write. In one-per-day mode the file name carries a day number, and every flush
 * first calls checkDateChange so that entries written after a day change go to that day's file. A
 * version header line comes before the first flushed batch unless leading messages are suppressed.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Reflection;

namespace NorleRio
{
    public class MessLog: TList<string>
    {
        /// <summary>
        /// Buffer size that triggers an automatic flush in Add; zero or a negative value turns that
        /// off, so entries are written only by an explicit Flush or at finalization.
        /// </summary>
        public Int32 maxItems = 250;
        
        const string DATEFORMAT = "HH:mm:ss.fff dd/MM/yy";

        bool OverWrite = false;
        bool OnePerDay = false;
        bool FullMonth = false;
        bool noStartMsg = false;
        /// <summary>
        /// Day number of the file currently in use in one-per-day mode; it stays -1 until
        /// GetDtFileName first runs, and checkDateChange compares it with today's number.
        /// </summary>
        int LDayOfWeek = -1;
        bool AddVersion = true;

        private string fLogFileName;
        private string fLogPath;
        private string OpenFile;

        public MessLog(string FileName) {
            fLogFileName = FileName;
            OverWrite = true;
            OnePerDay = true;
            FullMonth = false;
            noStartMsg = false;
            startMessL();
        }

        public MessLog(string FileName, bool noLeadMsg) {
            fLogFileName = FileName;
            OverWrite = true;
            OnePerDay = true;
            FullMonth = false;
            noStartMsg = noLeadMsg;
            startMessL();
        }

        public MessLog(string FileName, bool OverWr, bool OnePD, bool KeepMonth) {
            fLogFileName = FileName;
            FullMonth = KeepMonth;
            OverWrite = OverWr;
            OnePerDay = OnePD;
            noStartMsg = false;
            startMessL();
        }

        public MessLog(string FileName, bool OverWr, bool OnePD, bool KeepMonth, bool noLeadMsg) {
            fLogFileName = FileName;
            FullMonth = KeepMonth;
            OverWrite = OverWr;
            OnePerDay = OnePD;
            noStartMsg = noLeadMsg;
            startMessL();
        }

        private void startMessL() {
            // An empty name falls back to Messages.log, and a name that neither starts with a
            // backslash nor has a drive colon is taken as relative to ApplicationPath.
            if (fLogFileName.Length == 0) fLogFileName = "Messages.log";
            if (!fLogFileName.StartsWith("\\") && !(fLogFileName.Substring(1, 1) == ":")) fLogFileName = ApplicationPath() + fLogFileName;
            fLogFileName = Path.GetFullPath(fLogFileName);
            fLogPath = Path.GetDirectoryName(fLogFileName);
            // Nothing is deleted here in one-per-day mode: GetDtFileName records today's number,
            // so checkDateChange clears a file only when the day later changes.
            if (OnePerDay)
                OpenFile = GetDtFileName();
            else {
                OpenFile = fLogFileName;
                if (OverWrite && myFile.Exists(OpenFile)) myFile.Delete(OpenFile);
            }
            try { if (!myDirectory.Exists(Path.GetDirectoryName(OpenFile))) myDirectory.Create(Path.GetDirectoryName(OpenFile)); } catch { }
            if (!noStartMsg) Add("Start Log");
            AddVersion = !noStartMsg;
        }

        ~MessLog() {
             if (!noStartMsg)
                Flush("End Log");
            else
                Flush("");
        }

        /// <summary>
        /// Appends text to the newest buffered entry without a new timestamp, so one line can be
        /// built in pieces; with an empty buffer it starts a timestamped entry instead.
        /// </summary>
        public int AddToLast(string mess) {

            if (Count > 0) {
                try { this[Count - 1] = this[Count - 1] + mess; } catch { }
            } else
                this.Add(mess);
            return Count;
        }

        public new void Add(string mess) {
            try { base.Add(DateTime.Now.ToString(DATEFORMAT) + " - " + mess); } catch { }
            // With the default of 250, adding the 250th entry writes all 250 and empties the
            // buffer.
            if (maxItems > 0 && Count >= maxItems) iFlush(string.Empty);
        }

        public void Flush(string msg, params object[] args) {
            iFlush(String.Format(msg, args));
        }

        public void Flush(string msg) {
            iFlush(msg);
        }

        public void Flush() {
            iFlush(string.Empty);
        }

        private void iFlush(string msg) {
            try {
                // This uses base.Add rather than Add, so adding the closing message cannot start a
                // nested flush.
                if (msg != string.Empty) { try { base.Add(DateTime.Now.ToString(DATEFORMAT) + " - " + msg); } catch { } }
                if (Count > 0) {
                    // The buffer is copied and cleared before writing, so if the file cannot be
                    // opened the swallowed exception leaves those entries unwritten.
                    string[] SaveItems = this.ToArray();
                    Clear();
                    checkDateChange();
                    try {
                        // OpenOrCreate followed by a seek to the end appends to an existing file
                        // instead of truncating it.
                        using (FileStream FSt = new FileStream(OpenFile, FileMode.OpenOrCreate)) {
                            using (StreamWriter SW = new StreamWriter(FSt)) {
                                FSt.Seek(0, SeekOrigin.End);
                                if (AddVersion) {
                                    try {
                                        SW.WriteLine(".....................  Version - " + System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString());
                                    } catch { }
                                    AddVersion = false;
                                }
                                for (int i = 0; i < SaveItems.Length; i++) SW.WriteLine(SaveItems[i]);
                            }
                        }
                    } catch { }
                }
            } catch { }
        }

        /// <summary>
        /// Builds the day-numbered name and records the number in LDayOfWeek. Weekdays map Sunday
        /// to 1 through Saturday to 7, so C:\logs\App.log on a Wednesday becomes C:\logs\App4.log;
        /// with FullMonth the day of the month is used instead.
        /// </summary>
        public string GetDtFileName() {
            string Extension = Path.GetExtension(fLogFileName);
            if (FullMonth) LDayOfWeek = DateTime.Now.Day; else LDayOfWeek = (int)DateTime.Now.DayOfWeek + 1;
            return fLogPath + "\\" + Path.GetFileNameWithoutExtension(fLogFileName) + LDayOfWeek.ToString() + Extension;
        }


        private void checkDateChange() {
            if (OnePerDay) {
                int DayOfWeek;
                if (FullMonth) DayOfWeek = DateTime.Now.Day; else DayOfWeek = (int)DateTime.Now.DayOfWeek + 1;
                if (!(LDayOfWeek == DayOfWeek)) {
                    OpenFile = GetDtFileName();
                    // Overwriting deletes the file left by the previous week or month with the
                    // same number and queues a fresh version header; without OverWrite, new
                    // entries are appended to that file.
                    if (OverWrite) {
                        if (myFile.Exists(OpenFile)) myFile.Delete(OpenFile);
                        AddVersion = !noStartMsg;
                    }
                }
            }
        }

        public static string ApplicationPath() {
            string codeBase = Assembly.GetExecutingAssembly().GetName().CodeBase;

            // Now change it to c:\path\path\file.dll
            int iLastPos = codeBase.LastIndexOf('/');
            if (iLastPos >= 0) {
                codeBase = codeBase.Replace('/', '\\');
            }

            if (codeBase.ToLower().StartsWith("file:")) {
                codeBase = codeBase.Substring(5);
                iLastPos = codeBase.IndexOf(":");
                if (!(iLastPos < 0)) codeBase = codeBase.Substring(iLastPos - 1);
            }

            // Now cut off the path to the codeBase,
            // because that contains the filename
            iLastPos = codeBase.LastIndexOf('\\');
            if (iLastPos == -1)
                codeBase = "";
            else
                codeBase = codeBase.Remove(iLastPos + 1, codeBase.Length - iLastPos - 1);
            // Debug and Release are trimmed before bin, so C:\app\bin\Debug\ becomes C:\app\bin\
            // and then C:\app\.
            if (codeBase.ToLower().EndsWith("\\debug\\")) codeBase = codeBase.Substring(0, codeBase.Length - 6);
            if (codeBase.ToLower().EndsWith("\\release\\")) codeBase = codeBase.Substring(0, codeBase.Length - 8);
            if (codeBase.ToLower().EndsWith("\\bin\\")) codeBase = codeBase.Substring(0, codeBase.Length - 4);
            return codeBase;
        }
    }
}
