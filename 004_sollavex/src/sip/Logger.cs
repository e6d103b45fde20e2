/*
 * Appends timestamped, level-tagged lines to one log file and also echoes each line to the console
 * and to LogOutput subscribers. The file path is fixed by SetFullPath during construction. A named
 * mutex built from the MD5 hex of that path serializes writes, rollover, erase and setting
 * changes, including across processes that use the same path. Each LogLine first lets BackupLog
 * move or delete an oversized file, then opens, appends to and closes the file. The static Log
 * class exposes one shared instance, created lazily.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Text;


namespace sollavex.sip
{
	public class Logger
        {
            #region Construct

            public delegate void OutputEventHandler(Object sender, string sline);

            /// <summary>
            /// Order matters: LogLine writes a line only when its level is at or below LogLevel.
            /// None blocks everything, and Xtra lets every level through.
            /// </summary>
            public enum Level
            {
                None = -1,
                Error = 0,
                Warning,
                Info,
                Xtra
            }

            /// <summary>
            /// Every constructor defers to Construct. Unless told otherwise, the file goes in a
            /// "debug" subfolder next to the entry executable and is named after it, e.g.
            /// "app.exe.log".
            /// </summary>
            public Logger()
            {
                Construct(null, false, false, "debug");
            }

            public Logger(string sfilename)
            {
                Construct(sfilename, false, false, "debug");
            }

            public Logger(bool buseappdata, bool buseraware)
            {
                Construct(null, buseappdata, buseraware, "debug");
            }

            public Logger(bool buseappdata, bool buseraware, string ssubdir)
            {
                Construct(null, buseappdata, buseraware, ssubdir);
            }

            public Logger(string sfilename, bool buseappdata, bool buseraware, string ssubdir)
            {
                Construct(sfilename, buseappdata, buseraware, ssubdir);
            }

            /// <summary>
            /// The path must be set first because the mutex name is derived from it; a later
            /// SetFullPath changes the file but keeps this mutex.
            /// </summary>
            private void Construct(string sfilename, bool buseappdata, bool buseraware, string ssubdir)
            {
                SetFullPath(sfilename, buseappdata, buseraware, ssubdir);
                m_mutex = new Mutex(false, Crypter.ComputeMD5Digest(m_spath));
            }

            #endregion

            #region Exception Dumping

            /// <summary>
            /// Appends the type, message and stack of the exception and each inner exception to a
            /// separate file. ChangeExtension swaps only the final ".log", so "app.exe.log" becomes
            /// "app.exe.ue_dump.log". This method does not take the mutex.
            /// </summary>
            public void UnhandledExceptionDump(Exception ex)
            {
                string upath = Path.ChangeExtension(m_spath, ".ue_dump.log");
                StreamWriter writer = new StreamWriter(upath, true, Encoding.UTF8);

                DateTime date = DateTime.Now;
                writer.WriteLine("Unhandled Exception on {0} {1}", date.ToLongDateString(), date.ToLongTimeString());
                writer.WriteLine("");

                while (ex != null)
                {
                    writer.WriteLine("Type={0}", ex.GetType().FullName);
                    writer.WriteLine("");

                    writer.WriteLine("Message={0}", ex.Message);
                    writer.WriteLine("");

                    writer.WriteLine("Stack={0}", ex.StackTrace);
                    writer.WriteLine("");

                    ex = ex.InnerException;
                }

                writer.WriteLine("--------------------------------------------------------------------------------");
                writer.WriteLine("");
                writer.Close();
            }

            #endregion

            #region X/I/W/E

            /// <summary>
            /// Short wrappers, one per level. A plain string picks the one-argument form, so braces
            /// in it are written as they are.
            /// </summary>
            public void X(string sline)
            {
                LogLine(Level.Xtra, sline);
            }

            public void X(string sformat, params object[] prms)
            {
                LogLine(Level.Xtra, sformat, prms);
            }

            public void I(string sline)
            {
                LogLine(Level.Info, sline);
            }

            public void I(string sformat, params object[] prms)
            {
                LogLine(Level.Info, sformat, prms);
            }

            public void W(string sline)
            {
                LogLine(Level.Warning, sline);
            }

            public void W(string sformat, params object[] prms)
            {
                LogLine(Level.Warning, sformat, prms);
            }

            public void E(string sline)
            {
                LogLine(Level.Error, sline);
            }

            public void E(string sformat, params object[] prms)
            {
                LogLine(Level.Error, sformat, prms);
            }

            #endregion

            #region LogLine

            /// <summary>
            /// With no arguments the text is logged unformatted, so a line holding literal braces
            /// never reaches string.Format and cannot throw there.
            /// </summary>
            public void LogLine(Level lvl, string sformat, params object[] prms)
            {
                if (prms.Length == 0)
                {
                    LogLine(lvl, sformat);
                    return;
                }

                LogLine(lvl, string.Format(sformat, prms));
            }

            /// <summary>
            /// Handlers are stored in f; the accessors lock on this instance, not on the mutex.
            /// </summary>
            public event OutputEventHandler LogOutput
            {
                [MethodImpl(MethodImplOptions.Synchronized)]
                add { f += value; }

                [MethodImpl(MethodImplOptions.Synchronized)]
                remove { f -= value; }
            }

            /// <summary>
            /// The level test runs before taking the mutex, so filtered lines cost no lock. Output
            /// goes to the file, then the console, then listeners, and listeners therefore run
            /// while the mutex is held.
            /// </summary>
            public void LogLine(Level lvl, String sline)
            {
                if (lvl > m_loglevel)
                {
                    return;
                }

                m_mutex.WaitOne();

                try
                {
                    // Rollover runs before the append, so once the old file has been moved or
                    // deleted the new line starts a fresh file.
                    BackupLog();

                    try
                    {
                        using (StreamWriter writer = new StreamWriter(this.m_spath, true, Encoding.UTF8))
                        {
                            // The prefix is the timestamp, the thread's hash code in hex padded to
                            // three digits, and the level's first letter. A Warning from a thread
                            // whose hash is 10 carries ":00A:W: ".
                            writer.Write("{0}:{1:X3}:{2}: ", DateTime.Now.ToString("yyMMdd-HHmmss.fff"), Thread.CurrentThread.GetHashCode(), lvl.ToString()[0]);
                            writer.WriteLine(sline);
                            writer.Flush();
                            writer.Close();
                        }
                    }
                    catch (Exception ex)
                    {
                        // possibly locked log
                        EventLog.WriteEntry("Sollavex.Assistant.Client", "Error opening the log file, log file locked: " + this.m_spath + " Error:" + ex.Message, EventLogEntryType.Error);
                    }
                    if (m_toconsole)
                    {
                        Console.WriteLine(sline);
                    }

                    // notify listeners
                    if (f != null)
                    {
                        f(this, sline);
                    }
                }
                catch (Exception ex)
                {
                    // Any other failure, including one thrown by a listener, is printed to the
                    // console and swallowed here.
                    Console.WriteLine(string.Format("The following exception occured: {0}", ex.Message));
                }
                finally
                {
                    // Released in finally, so a failed write or listener cannot leave the mutex
                    // held.
                    m_mutex.ReleaseMutex();
                }
            }

            #endregion


        #region Backup Logic

        /// <summary>
        /// The size is checked only when the interval has passed. m_nextbackup starts at
        /// construction time, so the first write checks. Each check, even one that finds the file
        /// small, pushes the next one m_backupintervalminutes ahead, and an interval of 0 checks on
        /// every write.
        /// </summary>
        private void BackupLog()
        {
            // no file no backup
            if (!File.Exists(m_spath))
            {
                return;
            }

            // backup size equal to zero - cannot backup
            if (m_backupmaxsizebytes <= 0)
            {
                return;
            }

            // not its time yet
            if (DateTime.Now < m_nextbackup)
            {
                return;
            }

            // do the next backup in our interval minutes
            m_nextbackup = DateTime.Now.AddMinutes(m_backupintervalminutes);

            // current length of log
            var fi = new FileInfo(m_spath);

            // not above max keep so far
            if (fi.Length < m_backupmaxsizebytes)
            {
                return;
            }

            // over the max allowed -- backup now

            // **BASE**\\Backup\\YYYYMMDD\\T9999.HHMMSS.log
            // **BASE**\\T9999.log

            // backup file
            string bup;

            // A failed move or delete is ignored, and the current file keeps growing until a later
            // check succeeds.
            try
            {
                // Every ".log" is removed from the name before the time is added, so "app.exe.log"
                // is moved as "app.exe.HHmmss.log" inside the dated folder. Without KeepBackup the
                // file is deleted instead.
                if (_keepBackup)
                {
                    bup = Path.Combine(Directory.GetParent(m_spath).FullName, "Backup");

                    if (!Directory.Exists(bup))
                    {
                        Directory.CreateDirectory(bup);
                    }

                    bup = Path.Combine(bup, DateTime.Now.ToString("yyyyMMdd"));

                    if (!Directory.Exists(bup))
                    {
                        Directory.CreateDirectory(bup);
                    }

                    bup = Path.Combine(bup, String.Format("{0}.{1}.log", Path.GetFileName(m_spath).Replace(".log", ""), DateTime.Now.ToString("HHmmss")));

                    File.Move(m_spath, bup);
                }
                else
                {
                    File.Delete(m_spath);
                }
            }
            catch
            {
            }
        }

        #endregion

        /// <summary>
        /// Takes the mutex so the file is not removed in the middle of another append.
        /// </summary>
        public void EraseLog()
        {
            m_mutex.WaitOne();

            try
            {
                if (File.Exists(m_spath))
                {
                    File.Delete(m_spath);
                }
            }
            finally
            {
                m_mutex.ReleaseMutex();
            }
        }

        /// <summary>
        /// Write-only. Zero, the default, turns rollover off; negative values throw.
        /// </summary>
        public long BackupMaxSizeBytes
        {
            set
            {
                if (value < 0)
                {
                    throw new ArgumentOutOfRangeException();
                }

                m_mutex.WaitOne();
                m_backupmaxsizebytes = value;
                m_mutex.ReleaseMutex();
            }
        }

        public bool KeepBackup
        {
            set
            {
                m_mutex.WaitOne();
                _keepBackup = value;
                m_mutex.ReleaseMutex();
            }
        }

        /// <summary>
        /// Minutes between size checks, limited to 0 to 60; the default is 10.
        /// </summary>
        public int BackupIntervalMinutes
        {
            get
            {
                m_mutex.WaitOne();
                int blon = m_backupintervalminutes;
                m_mutex.ReleaseMutex();
                return blon;
            }
            set
            {
                if (value < 0 || value > 60)
                {
                    throw new ArgumentOutOfRangeException();
                }

                m_mutex.WaitOne();
                m_backupintervalminutes = value;
                m_mutex.ReleaseMutex();
            }
        }

        /// <summary>
        /// Read without the mutex.
        /// </summary>
        public string FullPath
        {
            get
            {
                return this.m_spath;
            }
        }

        /// <summary>
        /// A null file name falls back to the entry assembly's file name. With buseappdata the base
        /// folder is roaming ApplicationData when buseraware, otherwise CommonApplicationData;
        /// without it, the base is the executable's folder. ssubdir is added when not empty, the
        /// folder is created if missing, and ".log" is appended, e.g. "svc" gives "&lt;exe
        /// folder&gt;\debug\svc.log".
        /// </summary>
        public string SetFullPath(string sfilename, bool buseappdata, bool buseraware, string ssubdir)
        {
            if (sfilename == null)
            {
                sfilename = Path.GetFileName(Assembly.GetEntryAssembly().Location);
            }

            if (sfilename == null)
            {
                throw new ArgumentNullException();
            }

            string spath = string.Empty;

            if (buseappdata)
            {
                spath = Environment.GetFolderPath(buseraware ? Environment.SpecialFolder.ApplicationData : Environment.SpecialFolder.CommonApplicationData);
            }
            else
            {
                spath = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
            }

            if (!string.IsNullOrEmpty(ssubdir))
            {
                spath = Path.Combine(spath, ssubdir);
            }

            if (!Directory.Exists(spath))
            {
                Directory.CreateDirectory(spath);
            }

            m_spath = Path.Combine(spath, sfilename + ".log");

            return m_spath;
        }

        public bool ToConsole
        {
            get
            {
                m_mutex.WaitOne();
                bool bon = m_toconsole;
                m_mutex.ReleaseMutex();
                return bon;
            }
            set
            {
                m_mutex.WaitOne();
                m_toconsole = value;
                m_mutex.ReleaseMutex();
            }
        }

        /// <summary>
        /// Defaults to Error, the enum's zero value, so only errors are logged until this is
        /// raised.
        /// </summary>
        public Level LogLevel
        {
            get
            {
                m_mutex.WaitOne();
                Level lon = m_loglevel;
                m_mutex.ReleaseMutex();
                return lon;
            }
            set
            {
                m_mutex.WaitOne();
                m_loglevel = value;
                m_mutex.ReleaseMutex();
            }
        }

        #region Privates

        /// <summary>
        /// LogOutput subscribers, called with each line after it is written.
        /// </summary>
        private OutputEventHandler f;

        /// <summary>
        /// Starts at construction time, so the first LogLine can already roll the file.
        /// </summary>
        private DateTime m_nextbackup = DateTime.Now;
        private int m_backupintervalminutes = 10;

        private bool m_toconsole;
        private Level m_loglevel;
        private System.Threading.Mutex m_mutex;
        private string m_spath;
        private long m_backupmaxsizebytes;
        /// <summary>
        /// Default false, so rollover deletes the old file rather than keeping it.
        /// </summary>
        private bool _keepBackup;

        #endregion
    }

    // global static class log anyone can print his stuff
	public static class Log
        {
            /// <summary>
            /// Every call goes through the shared Logger property, which creates a default instance
            /// on first use.
            /// </summary>
            public static void I(string sformat, params object[] prms)
            {
                Logger.I(sformat, prms);
            }

            public static void W(string sformat, params object[] prms)
            {
                Logger.W(sformat, prms);
            }

            public static void E(string sformat, params object[] prms)
            {
                Logger.E(sformat, prms);
            }

            public static void X(string sformat, params object[] prms)
            {
                Logger.X(sformat, prms);
            }

            public static void SetFullPath(string sfilename, bool buseappdata, bool buseraware, string ssubdir)
            {
                Logger.SetFullPath(sfilename, buseappdata, buseraware, ssubdir);
            }

            /// <summary>
            /// Created lazily with the parameterless constructor. Assigning a new instance
            /// redirects all later Log calls.
            /// </summary>
            public static Logger Logger
            {
                get
                {
                    if (s_logger == null)
                    {
                        s_logger = new Logger();
                    }

                    return s_logger;
                }
                set
                {
                    s_logger = value;
                }
            }

            private static Logger s_logger;
        }
}
