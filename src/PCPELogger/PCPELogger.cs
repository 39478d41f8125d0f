using System;
using System.IO;
using System.Reflection;

namespace DALDARA.PCPELogger
{
    /// <Class>
    /// Name:PCPELogger
    /// Description:
    /// Application wide logger; appends a line per entry to PCPELog.txt beside the assembly.
    /// Timers log from pool threads, hence every write is locked.
    /// </Class>
    public class PCPELogger
    {
        private static PCPELogger loggerSelfReff = null;
        private static readonly object objLock = new object();
        private readonly string strLogFile = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "PCPELog.txt");

        /// <Property>
        /// Name:Instance
        /// Description:
        /// Single ton implementation.
        /// </Property>
        public static PCPELogger Instance
        {
            get
            {
                // This is the same lock as WriteEntry, so getting the instance waits while an
                // entry is being written.
                lock (objLock)
                {
                    if (loggerSelfReff == null)
                    {
                        loggerSelfReff = new PCPELogger();
                    }
                    return loggerSelfReff;
                }
            }
        }

        public void LogInformation(string strClassName, string strMethodName, string strMessage)
        {
            WriteEntry("INFO", strClassName, strMethodName, strMessage);
        }

        public void LogWarning(string strClassName, string strMethodName, string strMessage)
        {
            WriteEntry("WARNING", strClassName, strMethodName, strMessage);
        }

        public void LogError(string strClassName, string strMethodName, Exception objException, string strMessage)
        {
            // Convert.ToString gives an empty string for a null exception, so the message is still
            // logged.
            WriteEntry("ERROR", strClassName, strMethodName, strMessage + " " + Convert.ToString(objException));
        }

        private void WriteEntry(string strLevel, string strClassName, string strMethodName, string strMessage)
        {
            // The lock orders writers within this process only. The file is opened and closed for
            // each entry, so no handle is held between entries.
            lock (objLock)
            {
                // shared for reading and writing, so that a reader of the log never stops the next entry
                using (StreamWriter writer = new StreamWriter(new FileStream(strLogFile, FileMode.Append, FileAccess.Write, FileShare.ReadWrite)))
                {
                    // This is local time, not UTC, so entries on either side of a clock change are
                    // not in time order.
                    writer.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + strLevel + " " +
                                     strClassName + "." + strMethodName + ": " + strMessage);
                }
            }
        }
    }
}
