// Stand-in for the CSLA .NET library, which no registry here serves: only the members that
// src/ calls, written from those callers.
using System;
using System.Collections.Generic;
using System.Linq.Expressions;

namespace Csla.Core
{
    public interface IPropertyInfo
    {
        string Name { get; }
        Type Type { get; }
    }

    /// <summary>
    /// Holds the values of the registered properties of one object.
    /// </summary>
    [Serializable]
    public abstract class ManagedObject
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        internal static PropertyInfo<P> Register<P>(LambdaExpression propertyLambda)
        {
            Expression body = propertyLambda.Body;
            if (body is UnaryExpression unary)
                body = unary.Operand;
            return new PropertyInfo<P>(((MemberExpression)body).Member.Name);
        }

        /// <summary>
        /// The value a property reads as until it is set.
        /// </summary>
        internal virtual object UnsetValue(Type type)
        {
            return type.IsValueType ? Activator.CreateInstance(type) : null;
        }

        internal object ReadProperty(IPropertyInfo property)
        {
            return _values.TryGetValue(property.Name, out object value) ? value : UnsetValue(property.Type);
        }

        internal void LoadProperty(IPropertyInfo property, object value)
        {
            _values[property.Name] = value;
        }

        protected P ReadProperty<P>(PropertyInfo<P> property)
        {
            return (P)ReadProperty((IPropertyInfo)property);
        }

        protected P GetProperty<P>(PropertyInfo<P> property)
        {
            return ReadProperty(property);
        }

        protected void LoadProperty<P>(PropertyInfo<P> property, P value)
        {
            LoadProperty((IPropertyInfo)property, value);
        }
    }
}

namespace Csla
{
    [Serializable]
    public class PropertyInfo<T> : Core.IPropertyInfo
    {
        public PropertyInfo(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public Type Type => typeof(T);
    }

    [Serializable]
    public abstract class CommandBase<T> : Core.ManagedObject where T : CommandBase<T>
    {
        protected static PropertyInfo<P> RegisterProperty<P>(Expression<Func<T, object>> propertyLambda)
        {
            return Register<P>(propertyLambda);
        }

        protected virtual void DataPortal_Execute()
        {
            throw new NotSupportedException("DataPortal_Execute is not implemented");
        }
    }

    [Serializable]
    public abstract class ReadOnlyBase<T> : Core.ManagedObject where T : ReadOnlyBase<T>
    {
        protected static PropertyInfo<P> RegisterProperty<P>(Expression<Func<T, object>> propertyLambda)
        {
            return Register<P>(propertyLambda);
        }
    }

    [Serializable]
    public abstract class CriteriaBase<T> : Core.ManagedObject where T : CriteriaBase<T>
    {
        protected static PropertyInfo<P> RegisterProperty<P>(Expression<Func<T, object>> propertyLambda)
        {
            return Register<P>(propertyLambda);
        }
    }

    /// <summary>
    /// A list that refuses changes while IsReadOnly is set, as it is from the start.
    /// </summary>
    [Serializable]
    public abstract class ReadOnlyListBase<T, C> : System.Collections.ObjectModel.Collection<C>
        where T : ReadOnlyListBase<T, C>
    {
        protected bool IsReadOnly { get; set; } = true;

        /// <summary>
        /// This stub raises no list-changed events, so the flag has no effect; in CSLA, clearing it
        /// stops ListChanged notifications.
        /// </summary>
        public bool RaiseListChangedEvents { get; protected set; } = true;

        /// <summary>
        /// Only inserts are refused while IsReadOnly is set, so removing, replacing or clearing
        /// items still works here; CSLA's read-only list refuses those as well.
        /// </summary>
        protected override void InsertItem(int index, C item)
        {
            if (IsReadOnly)
                throw new NotSupportedException("The list is read only");
            base.InsertItem(index, item);
        }
    }
}
