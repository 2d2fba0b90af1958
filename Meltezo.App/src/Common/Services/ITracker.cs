using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace Meltezo.Common.Services
{
    /// <summary>
    /// Logs messages at a level; the caller's member, file and line are filled in at the call site.
    /// </summary>
    public interface ITracker
    {
        Task LogAsync(
            LogLevel level, string message,
            Exception exception = null,
            object data = null,
            string category = null,
            IDictionary<string, string> properties = null,
            [CallerMemberName] string callerMember = null,
            [CallerFilePath] string sourceFilePath = null,
            [CallerLineNumber] int sourceLineNumber = 0);
    }
}
