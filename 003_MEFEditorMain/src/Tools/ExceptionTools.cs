/*
 * Wraps actions so that exceptions become error log entries instead of propagating. Each wrapper
 * runs the action once and returns null if it completes. Otherwise it returns an Error-level entry
 * from CreateErrorEntry whose message names the failed step through actionDescription.
 * ExecutingExceptions separates interpreting, parsing, call-limit and instance-limit failures and
 * keeps positions where the exception carries one. CodeModelExceptions separates COM failures,
 * while the drawing and editor-loading wrappers treat every exception alike.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;

using MEFEditor.ExtensionPoints;

namespace MEFEditor.Main.Tools
{
    public static class ExceptionTools
    {
        #region ExecutingExceptions - for interpreting, replacing exception handles, creates logEntry from exception
        /// <summary>
        /// global exception handler wrapper, to quick report all occured exceptions
        /// </summary>
        /// <param name="action">exception throw code</param>
        /// <param name="actionDescription">action description, EN: displayed after when</param>
        /// <returns>logEntry containing exception description</returns>
        public static ILogEntry ExecutingExceptions(this System.Action action, string actionDescription)
        {
            // The specific catch clauses come before Exception, which takes every remaining
            // exception type.
            try
            {
                action();
            }
            catch (InterpretingException interEx)
            {
                // For example, the description "executing composition point" gives "Interpreting
                // error when executing composition point". The exception's position lets the entry
                // point into the source.
                return CreateErrorEntry(string.Format("Interpreting error when {0}", actionDescription), interEx.Message, interEx.ErrorPosition);
            }
            catch (ParsingException parseEx)
            {
                return CreateErrorEntry(string.Format("Parsing error when {0}", actionDescription), parseEx.Message, parseEx.ErrorPosition);
            }
            catch(CallLimitReachedException callLimitEx)
            {
                // Limit exceptions carry no position, so these entries have none.
                return CreateErrorEntry(string.Format("Limit of calls was reached when {0}", actionDescription), callLimitEx.Message, null);
            }
            catch(InstanceLimitReachedException instLimitEx)
            {
                return CreateErrorEntry(string.Format("Limit of created instances was reached when {0}", actionDescription), instLimitEx.Message, null);
            }
            catch (Exception ex)
            {
                // Unknown exceptions store ex.ToString(), which keeps the exception type and stack
                // trace in the description.
                return CreateErrorEntry(string.Format("Unhandled exception when {0}", actionDescription), ex.ToString());
            }
            return null;
        }

        public static ILogEntry CodeModelExceptions(System.Action action, string actionDescription)
        {
            try
            {
                action();
            }
            catch (COMException exc)
            {
                // COM failures raised while processing the code model get their own message. Any
                // other exception falls to the general clause below.
                return CreateErrorEntry(string.Format("Processing CodeModel failed when {0}", actionDescription), exc.ToString());
            }
            catch (Exception ex)
            {
                return CreateErrorEntry(string.Format("Unhandled exception when {0}", actionDescription), ex.ToString());
            }
            return null;
        }

        public static ILogEntry DrawingExceptions(System.Action action, string actionDescription)
        {
            try
            {
                action();
            }
            catch (Exception ex)
            {
                return CreateErrorEntry(string.Format("Unhandled exception when {0}", actionDescription), ex.ToString());
            }
            return null;
        }

        public static ILogEntry EditorLoadingExceptions(System.Action action, string actionDescription)
        {
            try
            {
                action();
            }
            catch (Exception ex)
            {
                return CreateErrorEntry(string.Format("Unhandled exception when {0}", actionDescription), ex.ToString());
            }
            return null;
        }
        #endregion

        #region CreateErrorEntry - creates error logEntry
        /// <summary>
        /// pos defaults to null for errors that have no source location.
        /// </summary>
        public static ILogEntry CreateErrorEntry(string msg, string descr, IPosition pos = null)
        {
            return new LogEntry(LogLevels.Error, msg, descr, pos);
        }
        #endregion
    }
}
