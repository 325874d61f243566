/*
 * Appends timestamped setup trace text to one log file under the ProgramData folder through a
 * single shared static writer. InitLog opens that writer in append mode if none is open and writes
 * a start banner. Write, WriteLine and WriteUnformatted silently do nothing while no writer is
 * open. CloseLog writes a finish banner, closes the writer and clears it, so a later InitLog opens
 * a new one.
 */
using System;
using System.IO;

namespace Siemens.AltaLio.Sia.AddOn.ConfigurationFrontend
{
    enum Severity
    {
        /// <summary>
        /// Information that describes the routine steps of operation
        /// </summary>
        Information,
        /// <summary>
        /// A warning that indicates a problem that allows the operation to continue
        /// </summary>
        Warning,
        /// <summary>
        /// An error that causes the current operation to fail
        /// </summary>
        Error
    }

    static class Log
    {
        /// <summary>
        /// Shared writer. Null means the log is closed, and every write method checks this before
        /// writing.
        /// </summary>
        public static StreamWriter sw = null;
        /// <summary>
        /// Product name remembered from InitLog so that CloseLog can repeat it in the finish
        /// banner.
        /// </summary>
        public static string m_product = "";
        public static void InitLog(string product)
        {
            string path = Environment.GetEnvironmentVariable("ProgramData") +"\\Siemens\\Automation\\Logfiles\\Setup\\ConfigurationFrontend.log";
            // Calling InitLog again while the log is open reuses the same writer and only writes
            // another start banner.
            if (sw == null)
                sw = new StreamWriter(path, true);
            
            sw.WriteLine("\r\n");
            sw.WriteLine(DateTime.Now.ToString() + "     ****** Logging started for '" + product + "' ******");
            m_product = product;
        }

        internal static void Write(String Text, Severity severity = Severity.Information, bool NewTraceLine = false)
        {
            if (sw == null)
                return;
            switch (severity)
            {
                case Severity.Information:
                    // The timestamp and tag are added only when the text ends with CRLF or
                    // NewTraceLine is true. For example, "abc" is written bare and continues the
                    // current line, while "abc\r\n" becomes "<now>  [Information]  abc".
                    sw.Write(Text.EndsWith("\r\n") | NewTraceLine ? (DateTime.Now.ToString() + "  [Information]  " + Text) : Text);
                    break;
                case Severity.Warning:
                    sw.Write(Text.EndsWith("\r\n") | NewTraceLine ? (DateTime.Now.ToString() + "  [Warning    ]  " + Text) : Text);
                    break;
                case Severity.Error:
                    sw.Write(Text.EndsWith("\r\n") | NewTraceLine ? (DateTime.Now.ToString() + "  [ERROR      ]  " + Text) : Text);
                    break;
            }
            // Each Write is flushed at once, so the file holds every entry even if CloseLog is
            // never reached.
            sw.Flush();

        }

        internal static void WriteUnformatted(String Text)
        {
            if (sw == null)
                return;
            // Unlike Write, this does not flush. The text stays buffered until the next Write or
            // CloseLog.
            sw.Write(Text);
        }

        public static void CloseLog()
        {
            if (sw == null || sw.BaseStream == null)
                return;
            sw.WriteLine(DateTime.Now.ToString() + "     ****** Logging finished for '" + m_product + "' ******");
            sw.WriteLine("");
            sw.Close();
            // Clearing the writer makes later writes no-ops and lets InitLog create a fresh
            // writer.
            sw = null;
        }

        public static void WriteLine(String Text)
        {
            // The appended CRLF is what makes Write prefix the timestamp and severity tag.
            Write(Text + "\r\n", Severity.Information, false);
        }

        public static void WriteLine(String Text, Severity severity)
        {
            Write(Text + "\r\n", severity, false);
        }

   } 
}
