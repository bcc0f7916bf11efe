// Stand-in for the CSLA .NET library, which no registry here serves: only the members that
// src/ calls, written from those callers.
using System;
using System.Collections.Generic;
using Csla.Core;

namespace Csla.Rules
{
    /// <summary>
    /// A rule of one primary property. The primary property is AffectedProperties[0] and, until
    /// a rule sets its own list, its only input.
    /// </summary>
    public abstract class BusinessRule
    {
        protected BusinessRule(IPropertyInfo primaryProperty)
        {
            PrimaryProperty = primaryProperty;
            InputProperties = new List<IPropertyInfo> { primaryProperty };
            AffectedProperties = new List<IPropertyInfo> { primaryProperty };
        }

        public IPropertyInfo PrimaryProperty { get; }

        public List<IPropertyInfo> InputProperties { get; set; }

        public List<IPropertyInfo> AffectedProperties { get; }

        protected virtual void Execute(IRuleContext context)
        {
        }

        internal void Run(IRuleContext context)
        {
            Execute(context);
        }
    }

    public interface IRuleContext
    {
        Dictionary<IPropertyInfo, object> InputPropertyValues { get; }

        void AddErrorResult(IPropertyInfo property, string description);

        void AddOutValue(IPropertyInfo property, object value);
    }

    internal sealed class RuleContext : IRuleContext
    {
        public RuleContext(Dictionary<IPropertyInfo, object> inputPropertyValues)
        {
            InputPropertyValues = inputPropertyValues;
        }

        public Dictionary<IPropertyInfo, object> InputPropertyValues { get; }

        public List<BrokenRule> Errors { get; } = new List<BrokenRule>();

        public Dictionary<IPropertyInfo, object> OutValues { get; } = new Dictionary<IPropertyInfo, object>();

        public void AddErrorResult(IPropertyInfo property, string description)
        {
            // This stub accepts any property, unlike CSLA, which throws when the property is not
            // among the rule's AffectedProperties.
            Errors.Add(new BrokenRule(property.Name, description));
        }

        public void AddOutValue(IPropertyInfo property, object value)
        {
            OutValues[property] = value;
        }
    }

    /// <summary>
    /// The rules of one object, in the order they were added.
    /// </summary>
    public class BusinessRules
    {
        internal List<BusinessRule> Rules { get; } = new List<BusinessRule>();

        public void AddRule(BusinessRule rule)
        {
            Rules.Add(rule);
        }
    }

    [Serializable]
    public class BrokenRule
    {
        public BrokenRule(string property, string description)
        {
            Property = property;
            Description = description;
        }

        public string Property { get; }

        public string Description { get; }
    }

    [Serializable]
    public class BrokenRulesCollection : List<BrokenRule>
    {
    }

    [Serializable]
    public class ValidationException : Exception
    {
        public ValidationException(string message)
            : base(message)
        {
        }

        public ValidationException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}

namespace Csla.Rules.CommonRules
{
    /// <summary>
    /// Breaks when the property's value lies beyond the limit on the rule's side.
    /// </summary>
    public abstract class LimitRule<T> : BusinessRule where T : IComparable
    {
        private readonly T _limit;
        private readonly int _side;
        private readonly string _message;

        protected LimitRule(IPropertyInfo primaryProperty, T limit, int side, string message)
            : base(primaryProperty)
        {
            _limit = limit;
            _side = side;
            _message = message;
        }

        protected override void Execute(IRuleContext context)
        {
            // The message is added exactly as given, unlike CSLA, which first formats it with the
            // property's friendly name and the limit.
            if (Math.Sign(((T)context.InputPropertyValues[PrimaryProperty]).CompareTo(_limit)) == _side)
                context.AddErrorResult(PrimaryProperty, _message);
        }
    }

    public class MinValue<T> : LimitRule<T> where T : IComparable
    {
        public MinValue(IPropertyInfo primaryProperty, T min, string message)
            : base(primaryProperty, min, -1, message)
        {
        }
    }

    public class MaxValue<T> : LimitRule<T> where T : IComparable
    {
        public MaxValue(IPropertyInfo primaryProperty, T max, string message)
            : base(primaryProperty, max, 1, message)
        {
        }
    }
}
