/*
 * Writes log messages to a file or to the Windows event log. The static Umisteni picks the target,
 * and DetailUmisteni is the file path or event source name passed to whichever writer runs. Every
 * Write overload ends in Write(string, ESeverity). The exception overloads first turn the whole
 * InnerException chain, with stack traces, into one text, and the four-argument overload prefixes
 * an optional method name and line. Both properties are process-wide state read on every call. The
 * private writers catch their own exceptions and return the message as a string, while an
 * exception escaping Write itself goes to the console or a message box depending on
 * MpsGlobals.isSilent.
 */
using MaPSetup.CodeBehind.Enums;
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
namespace MaPSetup.CodeBehind.Classes
{
    public static class MaPSetupLog
    {
        /// <summary>
        /// Read on every Write call; MpsGlobals.SetInstruction sets it to Nelogovat for the NOLOG
        /// switch.
        /// </summary>
        public static ELogTarget Umisteni { get; set; }
        /// <summary>
        /// File path with directory when Umisteni is Soubor, event source name when it is EventLog.
        /// </summary>
        public static string DetailUmisteni { get; set; }
        /// <summary>
        /// Dispatches on Umisteni; a target value with no case here falls out of the switch and
        /// nothing is written.
        /// </summary>
        public static void Write(string p_message, ESeverity p_zavaznost)
        {
            try
            {
                switch (Umisteni)
                {
                    case ELogTarget.Nelogovat:
                        return;
                    case ELogTarget.Soubor:
                        WriteToFile(p_message, DetailUmisteni, p_zavaznost);
                        break;
                    case ELogTarget.EventLog:
                        WriteToEventLog(p_message, DetailUmisteni, p_zavaznost);
                        break;
                }
            }
            catch (Exception ex)
            {
                // The failure is reported without calling Write again; in silent mode it goes to
                // the console instead of a message box.
                if (MpsGlobals.isSilent)
                {
                    Console.WriteLine("ERROR: Nastala chyba '" + ex.Message + "' při pokusu o logování v metodě MaPSetupLog.Write().");
                }
                else
                {
                    System.Windows.Forms.MessageBox.Show("Nastala chyba '" + ex.Message + "' při pokusu o logování v metodě MaPSetupLog.Write().", "CHYBA", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                }
            }
        }
        /// <summary>
        /// Builds "method:line:message", leaving out the method part when it is null or empty and
        /// the line part only when it is 0. Example: ("Run", 42, "x") gives "Run:42:x", while
        /// (null, -1, "x") gives "-1:x".
        /// </summary>
        public static void Write(string p_method, int p_line, string p_message, ESeverity p_zavaznost)
        {
            string the_message = "";
            if (!string.IsNullOrEmpty(p_method)) the_message += p_method + ":";
            if (p_line != 0) the_message += p_line.ToString() + ":";
            the_message += p_message;
            Write(the_message, p_zavaznost);
        }
        /// <summary>
        /// Logs at Error severity with a fixed lead text; if building that text throws, only the
        /// new exception's message is logged.
        /// </summary>
        public static void Write(Exception exception)
        {
            try
            {
                Write("Nastala chyba", exception);
            }
            catch (Exception exc)
            {
                Write(exc.Message, ESeverity.Error);
            }
        }
        public static void Write(string pre_message, Exception exception)
        {
            try
            {
                Write(exception, pre_message, ESeverity.Error);
            }
            catch (Exception exc)
            {
                Write(exc.Message, ESeverity.Error);
            }
        }
        public static void Write(Exception exception, string pre_message, ESeverity severity)
        {
            Write(exception, pre_message, severity, null);
        }
        /// <summary>
        /// Passes method so the line where the exception went through that method can be looked up,
        /// with no lead text.
        /// </summary>
        public static void Write(Exception exception, MethodBase method)
        {
            Write(exception, null, ESeverity.Error, method);
        }
        /// <summary>
        /// Builds the optional pre_message on its own line, then the type, message and stack trace
        /// of each exception from the outermost inward. With a method, its name and the line from
        /// GetExceptionLine become the prefix, so a method not found on the stack yields
        /// "Name:-1:".
        /// </summary>
        public static void Write(Exception exception, string pre_message, ESeverity severity, MethodBase method)
        {
            try
            {
                // 0 adds no line prefix when no method is passed; -1 means the frame is not found.
                int line = 0;
                string from_method = null;                
                StringBuilder sb = new StringBuilder();
                if (!string.IsNullOrEmpty(pre_message)) sb.AppendLine(pre_message);
                // With a null exception only pre_message is logged, or an empty text if that is
                // empty too.
                if (exception != null)
                {
                    if (method != null)
                    {
                        line = GetExceptionLine(exception, method);
                        from_method = method.Name;
                    }                    
                    // The parameter itself is advanced through InnerException, so after the loop
                    // it is null.
                    while (exception != null)
                    {
                        sb.Append(exception.GetType().ToString() + ": " + exception.Message + "\r\n");
                        if (!string.IsNullOrEmpty(exception.StackTrace)) sb.Append("StackTrace = ").Append(exception.StackTrace);
                        sb.AppendLine();
                        exception = exception.InnerException;
                    }
                }
                string message = sb.ToString();
                Write(from_method, line, message, severity);
            }
            catch (Exception exc)
            {
                Write(exc.Message, ESeverity.Error);
            }
        }
        /// <summary>
        /// Writes one line per call: the first letter of the severity name (e.g. 'E' for Error), a
        /// dash, the time with milliseconds in invariant culture, the process id in brackets, then
        /// the message. 'U' remains only if the name were empty.
        /// </summary>
        private static string WriteToFile(string p_message, string p_filename_with_path, ESeverity p_zavaznost)
        {
            try
            {
                string message_prefix = p_zavaznost.ToString();
                char prefix = 'U';
                if (message_prefix.Length > 0) prefix = message_prefix[0];
                FileInfo fi = new FileInfo(p_filename_with_path);
                // OpenWrite opens or creates the file positioned at its start without truncating,
                // so the Seek to the current length is what makes each call append.
                using (FileStream fs = fi.OpenWrite())
                {
                    fs.Seek(fi.Length, SeekOrigin.Begin);
                    string all_line = string.Format("{0}-{1}:[{2}]{3}\r\n", prefix, DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss.fff", System.Globalization.CultureInfo.InvariantCulture), Process.GetCurrentProcess().Id, p_message);
                    // Encoding.Default is used, so the file must be read with the same encoding.
                    byte[] bytes = System.Text.Encoding.Default.GetBytes(all_line);
                    int length = bytes.Length;
                    // Writes in blocks of at most 8192 bytes; for a 20000-byte line the blocks are
                    // 8192, 8192 and 3616.
                    int chunkMaxLength = 8192;
                    for (int offset = 0; offset < length; offset += chunkMaxLength)
                    {
                        int chunkLength;
                        if (offset + chunkMaxLength > length) chunkLength = length - offset;
                        else chunkLength = chunkMaxLength;
                        fs.Write(bytes, offset, chunkLength);
                    }
                }
                return null;
            }
            catch (Exception exc)
            {
                return exc.Message;
            }
        }

        /// <summary>
        /// NoInlining keeps this method as its own stack frame, so frame 1 is its caller. Returns
        /// "Type.Method", with ":line" only for a nonzero line. It returns "" when the method has
        /// no ReflectedType and "-Exception-" if reading the stack throws.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetCurrentMethod()
        {
            try
            {
                // get call stack
                StackTrace stackTrace = new StackTrace();
                // get calling method name
                StackFrame stackFrame = stackTrace.GetFrame(1);
                MethodBase methodBase = stackFrame.GetMethod();
                int lineNumber = stackFrame.GetFileLineNumber();

                string methodName = methodBase.Name;
                if (methodBase.ReflectedType != null)
                {
                    string typeName = methodBase.ReflectedType.Name;
                    if (lineNumber == 0) return typeName + "." + methodName;
                    return string.Format("{0}.{1}:{2}", typeName, methodName, lineNumber);
                }
                return "";
            }
            catch (Exception)
            {
                return "-Exception-";
            }
        }

        /// <summary>
        /// CallerLineNumber fills p_line_number with the line of the call when no argument is
        /// given, and that value is returned as is.
        /// </summary>
        [Obsolete]
        public static int GetCurrentLine([CallerLineNumber] int p_line_number = 0, [CallerMemberName] string p_caller = null)
        {
            return p_line_number;
        }

        /// <summary>
        /// Returns the line of the first frame in e's stack trace whose method equals method, or of
        /// frame 0 (where e was thrown) when method is null. It returns -1 when no frame matches or
        /// anything throws, including an exception with no frames, and 0 when the frame has no line
        /// information.
        /// </summary>
        public static int GetExceptionLine(Exception e, MethodBase method)
        {
            int lineNumber = -1;
            try
            {
                StackTrace st = new StackTrace(e, true);
                if (method != null)
                {

                    foreach (StackFrame frame in st.GetFrames())
                    {
                        if (frame.GetMethod() == method)
                        {
                            lineNumber = frame.GetFileLineNumber();
                            break;
                        }
                    }
                }
                else
                {
                    // Get the line number from the stack frame
                    StackFrame frame = st.GetFrame(0);
                    lineNumber = frame.GetFileLineNumber();
                }
            }
            catch (Exception)
            {
                return -1;
            }
            return lineNumber;
        }

        /// <summary>
        /// Creates the source under the Application log on first use; that step and the write
        /// report failures as the returned exception message. Fatal is written as FailureAudit, and
        /// a severity with no case returns an error text without writing anything.
        /// </summary>
        private static string WriteToEventLog(string p_message, string p_source_name, ESeverity p_zavaznost)
        {
            try
            {
                if (!EventLog.SourceExists(p_source_name)) EventLog.CreateEventSource(p_source_name, "Application");
                switch (p_zavaznost)
                {
                    case ESeverity.Information:
                        EventLog.WriteEntry(p_source_name, p_message, EventLogEntryType.Information);
                        break;
                    case ESeverity.Warning:
                        EventLog.WriteEntry(p_source_name, p_message, EventLogEntryType.Warning);
                        break;
                    case ESeverity.Error:
                        EventLog.WriteEntry(p_source_name, p_message, EventLogEntryType.Error);
                        break;
                    case ESeverity.Fatal:
                        EventLog.WriteEntry(p_source_name, p_message, EventLogEntryType.FailureAudit);
                        break;
                    default:
                        return "Chybný typ závažnosti";
                }
                return null;
            }
            catch (Exception exc)
            {
                return exc.Message;
            }
        }
    }
}
