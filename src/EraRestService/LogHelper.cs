/*
 * Writes entries to the Windows event log under a fixed source, creating that source in its log
 * the first time it is missing. Each entry is prefixed with the name of the method that called the
 * public logging method, found by walking the stack. Information entries are written only when
 * forced or when EraRestService.Debugging is true. Errors and warnings are always written. None of
 * the public methods let an exception escape.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace EraRestService
{
    public static class LogHelper
    {
        private const string _eventLogSource = "Northwind Era REST Service";
        private const string _eventLog = "Northwind Software";

        /// <summary>
        /// Returns false on any exception, and LogEvent then drops the entry without writing it.
        /// </summary>
        private static bool LogExists()
        {
            bool bLogExists = false;

            try
            {
                if (EventLog.SourceExists(_eventLogSource))
                {
                    bLogExists = true;
                }
                else
                {
                    EventLog.CreateEventSource(_eventLogSource, _eventLog);
                    bLogExists = true;
                }
            }
            catch
            {
            }

            return bLogExists;
        }

        /// <summary>
        /// The 30000-character cut keeps the text below the event log's size limit for a single
        /// entry.
        /// </summary>
        private static void LogEvent(string message, EventLogEntryType type, bool sendMail = false)
        {
            try
            {
                if (LogExists())
                {
                    string sCalledByMethodName = GetCurrentMethod();
                    // When no caller name was found, the message is written with no prefix and no
                    // " - " separator.
                    message = sCalledByMethodName + (sCalledByMethodName.Length > 0 ? " - " : "") + message;
                    if (message.Length > 30000)
                    {
                        message = message.Substring(0, 30000).Trim();
                    }
                    EventLog.WriteEntry(_eventLogSource, message, type);
                }
            }
            catch (Exception ex)
            {
                // This fallback write can itself throw. The public wrappers catch and discard that
                // exception.
                EventLog.WriteEntry(_eventLogSource, ex.Message, EventLogEntryType.Error);
            }
        }

        public static void LogInformation(string message, bool forceEntry = false, bool sendMail = false)
        {
            try
            {
                // Information entries are skipped unless forced or debugging is on. SettingsHelper
                // forces its lookups through.
                if (forceEntry || EraRestService.Debugging)
                {
                    LogEvent(message, EventLogEntryType.Information, sendMail);
                }
            }
            catch { 
                
            }
        }

        public static void LogError(string message, bool sendMail = false)
        {
            try
            {
                LogEvent(message, EventLogEntryType.Error, sendMail);
            }
            catch { 
                
            }
        }

        public static void LogWarning(string message, bool sendMail = false)
        {
            try
            {
                LogEvent(message, EventLogEntryType.Warning, sendMail);
            }
            catch { 
                
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)] //We don't want the C# optimizer to put this function and the calling test function together in one 'in-line' function 
        private static string GetCurrentMethod()
        {
            string sMethod = string.Empty;
            try
            {
                // Frame 0 is this method, frame 1 is LogEvent, frame 2 is LogInformation, LogError
                // or LogWarning, and frame 3 is their caller, whose name is used. If the stack is
                // shallower, GetFrame returns null, the exception is caught, and an empty name is
                // returned.
                int iFramesNeeded = 3;
                StackTrace stackTrace = new StackTrace();
                sMethod = stackTrace.GetFrame(iFramesNeeded).GetMethod().Name;  //If calling this from a test method (no intermediate functions) you need to use StackTrace().GetFrame(1)
            }
            catch
            {
                //Not much we can do at that level
            }
            return sMethod;
        }

    }
}
