using System;
using System.Collections.Generic;
using System.Linq;

namespace Meltezo.Common
{
    /// <summary>
    /// Errors collected by a check, each with the target it is about.
    /// </summary>
    public class ValidationResult
    {
        private readonly List<KeyValuePair<string, string>> _errors = new List<KeyValuePair<string, string>>();

        public bool IsValid => _errors.Count == 0;

        public void AddError(string target, string errorText)
        {
            _errors.Add(new KeyValuePair<string, string>(target, errorText));
        }

        /// <summary>
        /// Every error as "target: text", one a line.
        /// </summary>
        public string AllErrors()
        {
            return string.Join(Environment.NewLine, _errors.Select(x => $"{x.Key}: {x.Value}"));
        }
    }
}
