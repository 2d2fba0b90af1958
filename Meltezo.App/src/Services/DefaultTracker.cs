/*
 * Writes log lines to the console when their level is at or above a minimum that can be changed at
 * runtime; event tracking does nothing. LogAsync only moves the synchronous Log onto the thread
 * pool, passing along the caller details captured where LogAsync was called.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Meltezo.Common.Services;

namespace Meltezo.App.Services
{
    /// <summary>
    /// Default tracker and logger
    /// </summary>
    public class DefaultTracker : ITracker
    {
        /// <summary>
        /// Minimum log level
        /// </summary>
        protected LogLevel MinimumLevel
        {
            get;
            private set;
        }

        /// <summary>
        /// Debug is the default minimum, so Debug and every level after it in LogLevel's enum order
        /// are written unless SetMinimumLevel changes the threshold.
        /// </summary>
        public DefaultTracker(LogLevel minimumLevel = LogLevel.Debug)
        {
            this.MinimumLevel = minimumLevel;
        }

        public virtual async Task LogAsync(
            LogLevel level, string message,
            Exception exception = null,
            object data = null,
            string category = null,
            IDictionary<string, string> properties = null,
            [CallerMemberName] string callerMember = null,
            [CallerFilePath] string sourceFilePath = null,
            [CallerLineNumber] int sourceLineNumber = 0)
        {
            // The caller attributes were filled in where LogAsync was called, so forwarding them
            // reports that caller's member, file and line rather than this lambda's.
            await Task.Run(() =>
            {
                Log(level, message, exception, data, category, properties, callerMember, sourceFilePath, sourceLineNumber);
            });
        }

        public virtual void Log(
            LogLevel level, string message,
            Exception exception = null,
            object data = null,
            string category = null,
            IDictionary<string, string> properties = null,
            [CallerMemberName] string callerMember = null,
            [CallerFilePath] string sourceFilePath = null,
            [CallerLineNumber] int sourceLineNumber = 0)
        {
            if (MinimumLevel <= level)
            {
                // Only the file name without extension is printed, so a path ending in
                // DefaultApiCallService.cs shows as DefaultApiCallService.
                var sourceFile = Path.GetFileNameWithoutExtension(sourceFilePath);

                // The timestamp carries milliseconds and the UTC offset; the exception text
                // follows the quoted message and is empty when no exception is given.
                Console.WriteLine("{0:yyyy-MM-dd HH:mm:ss.fff zzz} [{1}] [{2}.{3}>{4}] - '{5}'. {6}", DateTime.Now, level, sourceFile, callerMember, sourceLineNumber, message, exception);
            }
        }

        public void SetMinimumLevel(LogLevel level)
        {
            MinimumLevel = level;
        }

        public virtual Task TrackAsync(string eventName, string message = null, Exception exception = null, object data = null,
                              string category = null, IDictionary<string, string> properties = null, string callerMember = null,
                              string sourceFilePath = null, int sourceLineNumber = 0)
        {
            // Tracking is a no-op here; subclasses can override it.
            return Task.CompletedTask;
        }
    }
}
