using System.Collections.Generic;

namespace Meltezo.App.Models
{
    /// <summary>
    /// Reads the payload an app is started or notified with.
    /// </summary>
    public static class StartingPayload
    {
        /// <summary>
        /// Null when the payload is null or has no such key.
        /// </summary>
        public static string GetField(IDictionary<string, string> payload, string key)
        {
            return payload != null && payload.TryGetValue(key, out var value) ? value : null;
        }
    }
}
