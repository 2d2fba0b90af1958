// Stand-in for the MvvmValidation package (not served by NuGet here): the members that
// Meltezo.App and Spicy.App call, written from those callers.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace MvvmValidation
{
    /// <summary>
    /// Holds validation rules, each tied to one or more targets, and runs them all on demand.
    /// </summary>
    public class ValidationHelper
    {
        private readonly List<(string[] Targets, Func<RuleResult> Rule)> _rules = new List<(string[], Func<RuleResult>)>();

        /// <summary>
        /// Fails with the given text while the property's value is null, or an empty or blank string.
        /// </summary>
        public void AddRequiredRule(Expression<Func<object>> propertyExpression, string errorMessage)
        {
            var getter = propertyExpression.Compile();
            AddRule(((MemberExpression)propertyExpression.Body).Member.Name, () =>
            {
                var value = getter();
                return value == null || value is string text && string.IsNullOrWhiteSpace(text)
                    ? RuleResult.Invalid(errorMessage)
                    : RuleResult.Valid();
            });
        }

        public void AddRule(string target, Func<RuleResult> validateDelegate) =>
            _rules.Add((new[] { target }, validateDelegate));

        /// <summary>
        /// A failure of a rule with two targets is reported under both of them.
        /// </summary>
        public void AddRule(string target1, string target2, Func<RuleResult> validateDelegate) =>
            _rules.Add((new[] { target1, target2 }, validateDelegate));

        public void RemoveAllRules() => _rules.Clear();

        public ValidationResult ValidateAll()
        {
            var result = new ValidationResult();
            foreach (var (targets, rule) in _rules)
            {
                var ruleResult = rule();
                if (!ruleResult.IsValid)
                {
                    foreach (var target in targets)
                    {
                        result.ErrorList.Add(new ValidationError(target, ruleResult.Errors.FirstOrDefault()));
                    }
                }
            }
            return result;
        }
    }

    public class RuleResult
    {
        public bool IsValid => Errors.Count == 0;

        public IList<string> Errors { get; } = new List<string>();

        public static RuleResult Valid() => new RuleResult();

        public static RuleResult Invalid(string error)
        {
            var result = new RuleResult();
            result.Errors.Add(error);
            return result;
        }
    }

    public class ValidationError
    {
        public ValidationError(string target, string errorText)
        {
            Target = target;
            ErrorText = errorText;
        }

        public string Target { get; }

        public string ErrorText { get; }
    }

    public class ValidationResult
    {
        public IList<ValidationError> ErrorList { get; } = new List<ValidationError>();

        public bool IsValid => ErrorList.Count == 0;

        /// <summary>
        /// One entry a target; a target with several errors gets them on separate lines.
        /// </summary>
        public ObservableDictionary<string, string> AsObservableDictionary()
        {
            var dictionary = new ObservableDictionary<string, string>();
            foreach (var group in ErrorList.GroupBy(x => x.Target))
            {
                dictionary[group.Key] = string.Join(Environment.NewLine, group.Select(x => x.ErrorText));
            }
            return dictionary;
        }
    }

    /// <summary>
    /// A dictionary whose indexer gives the default value for a missing key.
    /// </summary>
    public class ObservableDictionary<TKey, TValue>
    {
        private readonly Dictionary<TKey, TValue> _items = new Dictionary<TKey, TValue>();

        public TValue this[TKey key]
        {
            get => _items.TryGetValue(key, out var value) ? value : default;
            set => _items[key] = value;
        }
    }
}
