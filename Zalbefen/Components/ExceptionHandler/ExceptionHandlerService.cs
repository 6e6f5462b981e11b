/*
 * Turns an exception into a text report and records it, falling back when a store fails.
 * GenerateMessage combines the process name, the recursive exception dump from AppendException,
 * this assembly's version and build date, and every loaded assembly's name. Log tries the Windows
 * event log first. If that throws, it passes the text to EventLogFull subscribers, or with none
 * appends it to a file under application data, and as a last step shows a message box.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows;
using Zalbefen.Services;

namespace Zalbefen.Components.ExceptionHandler
{
    public class ExceptionHandlerService : IExceptionService, IOverridableService, IOverridable
    {
        /// <summary>
        /// Read once; the major, minor and build parts go into every report, and the build part
        /// also yields the build date.
        /// </summary>
        private static readonly Version CurrentVersion = typeof(ExceptionHandlerService).Assembly.GetName().Version;
        private Action<string> eventLogFull;

        protected internal ExceptionHandlerService()
        {
            DefaultEventLogSource = "Application";
        }

        public string DefaultEventLogSource
        {
            get;
            set;
        }

        /// <summary>
        /// Subscribers get the full report when the event log write throws; having any subscriber
        /// skips the file fallback.
        /// </summary>
        public event Action<string> EventLogFull
        {
            add
            {
                Action<string> published = eventLogFull;
                Action<string> previous;
                do
                {
                    previous = published;
                    // Lock-free subscribe: combine with the delegate last read, then publish only
                    // if the field still holds that delegate. If another thread changed it
                    // meanwhile, retry with the newer value so no subscription is lost.
                    Action<string> current = (Action<string>)Delegate.Combine(previous, value);
                    published = Interlocked.CompareExchange(ref eventLogFull, current, previous);
                } while (!ReferenceEquals(published, previous));
            }
            remove
            {
                Action<string> published = eventLogFull;
                Action<string> previous;
                do
                {
                    previous = published;
                    // The same compare-and-swap loop, removing instead of combining; a handler
                    // that isn't subscribed leaves the list unchanged.
                    Action<string> current = (Action<string>)Delegate.Remove(previous, value);
                    published = Interlocked.CompareExchange(ref eventLogFull, current, previous);
                } while (!ReferenceEquals(published, previous));
            }
        }

        public virtual string GenerateMessage(Exception ex)
        {
            var message = new StringBuilder();
            message.Append("Process: ");
            message.AppendLine(Process.GetCurrentProcess().ProcessName);
            message.AppendLine();
            AppendException(ex, message);
            message.AppendLine();

            message.AppendLine("Zalbefen Information:");
            message.Append("Version = ");
            message.AppendLine(CurrentVersion.ToString(3));
            message.Append("Build Date = ");
            message.AppendLine(BuildToDate(CurrentVersion.Build));
            message.AppendLine();

            message.AppendLine("Versions:");
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies().OrderBy(a => a.FullName))
                message.AppendLine(assembly.FullName);
            return message.ToString();
        }

        public virtual void Log(Exception e)
        {
            var message = GenerateMessage(e);

            // Truncation keeps the start of the report, with the process and outermost exception,
            // and drops the end, where the loaded-assembly list sits.
            try
            {
                // Truncate to entrylog limit
                if (message.Length > 0x7FFE)
                    message = message.Substring(0, 0x7FFE);

                EventLog.WriteEntry(DefaultEventLogSource, message, EventLogEntryType.Error);
            }
            catch
            {
                // Copied to a local so a concurrent unsubscribe can't clear the field between the
                // null check and the call; an exception from a subscriber propagates out of Log.
                var handler = eventLogFull;
                if (handler != null)
                    handler(message);
                else
                {
                    try
                    {
                        File.AppendAllText(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Zalbefen.log"), message + Environment.NewLine + Environment.NewLine);
                    }
                    catch
                    {
                        MessageBox.Show("EventViewer and Local Filesystem full, can't log unhandled exception:\r\n\r\n" + message, "Unhandled Exception", MessageBoxButton.OK, MessageBoxImage.Hand);
                    }
                }
            }
        }

        /// <summary>
        /// Writes one exception's fields, skipping empty ones, then recurses into each collected
        /// inner exception below a 20-dash separator, so nested failures print depth-first in
        /// collection order.
        /// </summary>
        private static void AppendException(Exception e, StringBuilder message)
        {
            message.Append("Message: ");
            message.AppendLine(e.Message);

            message.AppendLine();
            message.Append("Type: ");
            message.AppendLine(e.GetType().FullName ?? string.Empty);

            if (!string.IsNullOrEmpty(e.HelpLink))
            {
                message.AppendLine();
                message.Append("HelpLink: ");
                message.AppendLine(e.HelpLink);
            }

            if (!string.IsNullOrEmpty(e.Source))
            {
                message.AppendLine();
                message.Append("Source: ");
                message.AppendLine(e.Source);
            }

            if (e.TargetSite != null)
            {
                message.AppendLine();
                message.Append("TargetSite: ");
                message.AppendLine(e.TargetSite.ToString());
            }

            if (!string.IsNullOrEmpty(e.StackTrace))
            {
                message.AppendLine();
                message.AppendLine("StackTrace: ");
                message.AppendLine(e.StackTrace);
            }

            if (e.Data != null && e.Data.Count > 0)
            {
                message.AppendLine();
                message.Append("Data: ");
                // The first key lands on the same line as the Data heading.
                foreach (DictionaryEntry entry in e.Data)
                {
                    message.Append(entry.Key.ToString());
                    message.Append(": ");
                    message.AppendLine(entry.Value != null ? entry.Value.ToString() : "(null)");
                }

                message.AppendLine();
            }

            var inners = new List<Exception>();
            // An aggregate's InnerException is the first of its InnerExceptions, listed below.
            if (e.InnerException != null && !(e is AggregateException))
                inners.Add(e.InnerException);
            
            var reflectionTypeEx = e as ReflectionTypeLoadException;
            if (reflectionTypeEx != null)
                inners.AddRange(reflectionTypeEx.LoaderExceptions);
            else
            {
                var aggregate = e as AggregateException;
                if (aggregate != null)
                    inners.AddRange(aggregate.InnerExceptions);
            }

            foreach (var ex in inners)
            {
                message.AppendLine();
                message.AppendLine(new string('-', 20));
                message.AppendLine();

                AppendException(ex, message);
            }
        }

        /// <summary>
        /// Reads the build number as years after 2000 times 1000 plus a day of that year counted
        /// from 1. Example: build 12345 gives 12345 / 1000 = 12 years after 2000 and 12345 % 1000 =
        /// 345, the 345th day of that year. A day part of 0 rolls back into the previous year, and
        /// / in the format is the current culture's date separator.
        /// </summary>
        private static string BuildToDate(int build)
        {
            int year = build / 1000;
            int day = build % 1000;
            return new DateTime(2000 + year, 1, 1).AddDays(day - 1).ToString("yyyy/MM/dd");
        }
    }
}
