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
    /// Breaks when the property's value is below the limit.
    /// </summary>
    public class MinValue<T> : BusinessRule where T : IComparable
    {
        private readonly T _min;
        private readonly string _message;

        public MinValue(IPropertyInfo primaryProperty, T min, string message)
            : base(primaryProperty)
        {
            _min = min;
            _message = message;
        }

        protected override void Execute(IRuleContext context)
        {
            if (((T)context.InputPropertyValues[PrimaryProperty]).CompareTo(_min) < 0)
                context.AddErrorResult(PrimaryProperty, _message);
        }
    }

    /// <summary>
    /// Breaks when the property's value is above the limit.
    /// </summary>
    public class MaxValue<T> : BusinessRule where T : IComparable
    {
        private readonly T _max;
        private readonly string _message;

        public MaxValue(IPropertyInfo primaryProperty, T max, string message)
            : base(primaryProperty)
        {
            _max = max;
            _message = message;
        }

        protected override void Execute(IRuleContext context)
        {
            if (((T)context.InputPropertyValues[PrimaryProperty]).CompareTo(_max) > 0)
                context.AddErrorResult(PrimaryProperty, _message);
        }
    }
}
