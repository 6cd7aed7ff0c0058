// Part of the stand-in for the VSTO runtime and Office (see Program.cs). The add-in declares its own embedded
// copies of the VSTO task-pane types and of the Word object model ([TypeIdentifier] interfaces, matched to the
// real ones by type equivalence). Another assembly can neither name those types (the compiler hides embedded
// interop types) nor hand over its own copies under Mono (no type equivalence), so the host hands its plain
// objects over as runtime proxies of the add-in's own interfaces: each call goes by member name to the host
// object, and host objects that come back are handed over the same way.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using Castle.DynamicProxy;
using Lannolia.OutlookDesktopAddIn;

namespace Lannolia.Stubs.OutlookHost
{
    /// <summary>Names the add-in interface a host class is handed over as.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    internal sealed class StandsForAttribute : Attribute
    {
        public StandsForAttribute(string interfaceName, params Type[] alsoImplements)
        {
            InterfaceName = interfaceName;
            AlsoImplements = alsoImplements;
        }

        public string InterfaceName { get; }

        public Type[] AlsoImplements { get; }
    }

    public static class AddInTypes
    {
        private static readonly Assembly AddInAssembly = typeof(ThisAddIn).Assembly;
        private static readonly ProxyGenerator Generator = new ProxyGenerator();
        private static readonly ConditionalWeakTable<object, object> ProxyOf = new ConditionalWeakTable<object, object>();
        private static readonly ConditionalWeakTable<object, object> TargetOf = new ConditionalWeakTable<object, object>();

        public static Type Get(string name) => AddInAssembly.GetType(name, true);

        /// <summary>The add-in-facing object for a host object (the same proxy each time).</summary>
        public static object Expose(object target)
        {
            var standsFor = target.GetType().GetCustomAttribute<StandsForAttribute>();
            lock (ProxyOf)
            {
                if (ProxyOf.TryGetValue(target, out var existing))
                {
                    return existing;
                }

                var proxy = Generator.CreateInterfaceProxyWithoutTarget(Get(standsFor.InterfaceName), standsFor.AlsoImplements, new Forwarder(target));
                ProxyOf.Add(target, proxy);
                TargetOf.Add(proxy, target);
                return proxy;
            }
        }

        /// <summary>The host object behind an add-in-facing proxy, or the value itself.</summary>
        public static object Unwrap(object value)
        {
            return value != null && TargetOf.TryGetValue(value, out var target) ? target : value;
        }

        public static object Wrap(object value, Type expected)
        {
            if (value == null || expected == typeof(void))
            {
                return value;
            }

            if (expected.IsEnum)
            {
                return Enum.ToObject(expected, Convert.ToInt32(value));
            }

            if (value.GetType().GetCustomAttribute<StandsForAttribute>() != null)
            {
                return Expose(value);
            }

            if (value is IEnumerator enumerator && expected.IsGenericType && expected.GetGenericTypeDefinition() == typeof(IEnumerator<>))
            {
                return Activator.CreateInstance(typeof(ExposingEnumerator<>).MakeGenericType(expected.GetGenericArguments()), enumerator);
            }

            return value is IEnumerator plain ? new ExposingEnumerator<object>(plain) : value;
        }

        private sealed class Forwarder : IInterceptor
        {
            private readonly object _target;

            public Forwarder(object target)
            {
                _target = target;
            }

            public void Intercept(IInvocation invocation)
            {
                var parameters = invocation.Method.GetParameters();
                var method = _target.GetType().GetMethods()
                                 .Where(m => m.Name == invocation.Method.Name && m.GetParameters().Length == parameters.Length)
                                 .OrderBy(m => m.DeclaringType == _target.GetType() ? 0 : 1)
                                 .FirstOrDefault()
                             ?? throw new NotSupportedException($"{invocation.Method.DeclaringType?.Name}.{invocation.Method.Name} is not provided by the host's {_target.GetType().Name}");
                var targetParameters = method.GetParameters();
                var arguments = invocation.Arguments.Select((a, i) => ToHost(Unwrap(a), targetParameters[i].ParameterType)).ToArray();
                object result;
                try
                {
                    result = method.Invoke(_target, arguments);
                }
                catch (TargetInvocationException exception)
                {
                    ExceptionDispatchInfo.Capture(exception.InnerException).Throw();
                    throw;
                }

                for (var i = 0; i < parameters.Length; i++)
                {
                    if (parameters[i].ParameterType.IsByRef)
                    {
                        invocation.SetArgumentValue(i, Wrap(arguments[i], parameters[i].ParameterType.GetElementType()));
                    }
                }

                invocation.ReturnValue = Wrap(result, invocation.Method.ReturnType);
            }

            private static object ToHost(object value, Type parameterType)
            {
                // Reflection would read Missing as "use the default"; host members take null for a missing argument.
                if (value is Missing)
                {
                    return null;
                }

                var type = parameterType.IsByRef ? parameterType.GetElementType() : parameterType;
                return value is Enum && type != typeof(object) && !type.IsEnum ? Convert.ChangeType(value, type) : value;
            }
        }

        private sealed class ExposingEnumerator<T> : IEnumerator<T>
        {
            private readonly IEnumerator _inner;

            public ExposingEnumerator(IEnumerator inner)
            {
                _inner = inner;
            }

            public T Current => (T)Wrap(_inner.Current, typeof(T));

            object IEnumerator.Current => Current;

            public bool MoveNext() => _inner.MoveNext();

            public void Reset() => _inner.Reset();

            public void Dispose()
            {
            }
        }
    }
}
