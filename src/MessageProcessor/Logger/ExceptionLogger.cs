/*
 * Appends one tab-separated line per error to a log file named after the constructor argument,
 * beside the program's files. Each line holds a local timestamp, then the module, method and
 * message. A lock shared by every instance keeps appends from interleaving.
 */
using System;
using System.IO;

namespace Logger
{
    #region class ExceptionLogger
    /// <summary>
    ///  Appends dated error lines to the log file &lt;name&gt;.log in the program's own folder.
    /// </summary>
    public class ExceptionLogger
    {
        private static readonly object m_objLock = new object();
        private string m_strLogFilePath;

        public ExceptionLogger(string p_strName)
        {
            m_strLogFilePath = Path.Combine(AppContext.BaseDirectory, p_strName + ".log");
        }

        public void LogError(string p_strModule, string p_strMethod, string p_strMessage)
        {
            string strLine = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "\t" + p_strModule + "\t" + p_strMethod + "\t" + p_strMessage + Environment.NewLine;
            lock (m_objLock)
            {
                File.AppendAllText(m_strLogFilePath, strLine);
            }
        }

        public void LogError(string p_strModule, string p_strMethod, Exception p_objException)
        {
            // The message and stack trace are joined by a space; a null exception throws here.
            LogError(p_strModule, p_strMethod, p_objException.Message + " " + p_objException.StackTrace);
        }
    }
    #endregion
}
