// Stand-in for the CSLA .NET library, which no registry here serves: only the members that
// src/ calls, written from those callers.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Csla.Rules;

namespace Csla.Core
{
    /// <summary>
    /// An editable object: its rules run when a property is set, and Save hands it to the
    /// data portal method that fits its state.
    /// </summary>
    [Serializable]
    public abstract class BusinessBase : ManagedObject
    {
        private bool _bypassPropertyChecks;

        protected BusinessBase()
        {
            BusinessRules = new BusinessRules();
        }

        protected BusinessRules BusinessRules { get; }

        public BrokenRulesCollection BrokenRulesCollection { get; } = new BrokenRulesCollection();

        public bool IsValid => BrokenRulesCollection.Count == 0;

        public bool IsNew { get; private set; } = true;

        public bool IsDeleted { get; private set; }

        public bool IsDirty { get; private set; } = true;

        /// <summary>
        /// While the returned object is not disposed, setting a property runs no rules.
        /// </summary>
        protected IDisposable BypassPropertyChecks
        {
            get
            {
                _bypassPropertyChecks = true;
                return new BypassScope(this);
            }
        }

        internal override object UnsetValue(Type type)
        {
            return type == typeof(string) ? string.Empty : base.UnsetValue(type);
        }

        protected virtual void AddBusinessRules()
        {
        }

        protected void SetProperty<P>(PropertyInfo<P> property, P value)
        {
            LoadProperty(property, value);
            IsDirty = true;
            if (_bypassPropertyChecks)
                return;

            List<BusinessRule> rules = BusinessRules.Rules;
            // The rules of the property itself run first; then, once each, the rules of the
            // properties they affect and of every rule that reads the property as an input.
            var others = rules.Where(r => r.PrimaryProperty == property).SelectMany(r => r.AffectedProperties)
                .Concat(rules.Where(r => r.InputProperties.Contains(property)).Select(r => r.PrimaryProperty))
                .Where(p => p != property).Distinct().ToList();
            CheckRules(property);
            foreach (Core.IPropertyInfo other in others)
                CheckRules(other);
        }

        private void CheckRules(IPropertyInfo property)
        {
            BrokenRulesCollection.RemoveAll(b => b.Property == property.Name);
            foreach (BusinessRule rule in BusinessRules.Rules.Where(r => r.PrimaryProperty == property).ToList())
                Run(rule);
        }

        private void Run(BusinessRule rule)
        {
            var context = new RuleContext(rule.InputProperties.ToDictionary(p => p, p => ReadProperty(p)));
            rule.Run(context);
            foreach (KeyValuePair<IPropertyInfo, object> outValue in context.OutValues)
                LoadProperty(outValue.Key, outValue.Value);
            BrokenRulesCollection.AddRange(context.Errors);
        }

        internal void Create()
        {
            AddBusinessRules();
            BrokenRulesCollection.Clear();
            foreach (BusinessRule rule in BusinessRules.Rules)
                Run(rule);
        }

        public virtual void Delete()
        {
            IsDeleted = true;
            IsDirty = true;
        }

        protected void MarkOld()
        {
            IsNew = false;
            IsDirty = false;
        }

        internal void SaveObject()
        {
            if (IsDeleted)
            {
                if (!IsNew)
                    DataPortal.Invoke(this, "DataPortal_DeleteSelf");
            }
            else
            {
                if (!IsValid)
                    throw new ValidationException("Object is not valid and can not be saved");
                DataPortal.Invoke(this, IsNew ? "DataPortal_Insert" : "DataPortal_Update");
            }
            MarkOld();
        }

        protected virtual void DataPortal_Insert()
        {
            throw new NotSupportedException("DataPortal_Insert is not implemented");
        }

        protected virtual void DataPortal_Update()
        {
            throw new NotSupportedException("DataPortal_Update is not implemented");
        }

        protected virtual void DataPortal_DeleteSelf()
        {
            throw new NotSupportedException("DataPortal_DeleteSelf is not implemented");
        }

        private sealed class BypassScope : IDisposable
        {
            private readonly BusinessBase _target;

            public BypassScope(BusinessBase target)
            {
                _target = target;
            }

            public void Dispose()
            {
                _target._bypassPropertyChecks = false;
            }
        }
    }
}

namespace Csla
{
    [Serializable]
    public abstract class BusinessBase<T> : Core.BusinessBase where T : BusinessBase<T>
    {
        protected static PropertyInfo<P> RegisterProperty<P>(Expression<Func<T, object>> propertyLambda)
        {
            return Register<P>(propertyLambda);
        }

        /// <summary>
        /// Inserts, updates or deletes the object through its data portal methods; an invalid
        /// object throws ValidationException. Returns the saved object.
        /// </summary>
        public virtual T Save()
        {
            SaveObject();
            return (T)this;
        }
    }
}
