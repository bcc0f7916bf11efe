// Stand-in for the CSLA .NET library, which no registry here serves: only the members that
// src/ calls, written from those callers.
using System;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Transactions;

namespace Csla
{
    public enum TransactionalTypes
    {
        TransactionScope
    }

    /// <summary>
    /// A data portal method marked with this attribute runs inside a TransactionScope, which
    /// completes only when the method returns normally.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class TransactionalAttribute : Attribute
    {
        public TransactionalAttribute(TransactionalTypes transactionType)
        {
            TransactionType = transactionType;
        }

        public TransactionalTypes TransactionType { get; }
    }

    /// <summary>
    /// Creates objects and calls their DataPortal_ methods, private ones too.
    /// </summary>
    public static class DataPortal
    {
        public static T Create<T>() where T : Core.BusinessBase
        {
            T result = (T)Activator.CreateInstance(typeof(T), nonPublic: true);
            result.Create();
            return result;
        }

        public static T Fetch<T>(object criteria)
        {
            T result = (T)Activator.CreateInstance(typeof(T), nonPublic: true);
            Invoke(result, "DataPortal_Fetch", criteria);
            return result;
        }

        public static T Execute<T>(T command)
        {
            Invoke(command, "DataPortal_Execute");
            return command;
        }

        internal static void Invoke(object target, string methodName, params object[] arguments)
        {
            MethodInfo method = null;
            for (Type type = target.GetType(); method == null && type != null; type = type.BaseType)
            {
                // An argument's runtime type must equal the parameter type exactly, so a parameter
                // declared as a base type or interface never matches here.
                method = type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.Name == methodName && m.GetParameters().Length == arguments.Length
                        && m.GetParameters().Select(p => p.ParameterType).SequenceEqual(arguments.Select(a => a.GetType())));
            }
            if (method == null)
                throw new MissingMethodException(target.GetType().FullName, methodName);

            if (method.GetCustomAttribute<TransactionalAttribute>() != null)
            {
                using (var scope = new TransactionScope())
                {
                    Call(method, target, arguments);
                    scope.Complete();
                }
            }
            else
            {
                Call(method, target, arguments);
            }
        }

        private static void Call(MethodInfo method, object target, object[] arguments)
        {
            try
            {
                method.Invoke(target, arguments);
            }
            catch (TargetInvocationException exception)
            {
                // The method's own exception is rethrown with its stack trace, unlike CSLA, which
                // wraps it in a DataPortalException.
                ExceptionDispatchInfo.Capture(exception.InnerException).Throw();
            }
        }
    }
}

namespace Csla.Data
{
    /// <summary>
    /// A data reader that reads a database null as an empty string.
    /// </summary>
    public class SafeDataReader : IDisposable
    {
        private readonly IDataReader _reader;

        public SafeDataReader(IDataReader reader)
        {
            _reader = reader;
        }

        public bool Read()
        {
            return _reader.Read();
        }

        public string GetString(string name)
        {
            int ordinal = _reader.GetOrdinal(name);
            return _reader.IsDBNull(ordinal) ? string.Empty : _reader.GetString(ordinal);
        }

        public void Dispose()
        {
            _reader.Dispose();
        }
    }
}
