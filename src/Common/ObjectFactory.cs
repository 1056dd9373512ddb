using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace Common
{
    /// <summary>
    /// Makes implementations of interfaces and classes. The implementation of a type is the
    /// concrete class, among the installed types, that can be assigned to it and has the highest
    /// <see cref="ObjectFactoryAttribute.Priority"/>; on a tie the first installed wins. Until
    /// <see cref="ObjectFactorySetup.Install"/> runs, the types of the loaded assemblies are used.
    /// </summary>
    public static class ObjectFactory
    {
        private static readonly object _lock = new object();

        private static readonly Dictionary<Type, Type> _instancetypes = new Dictionary<Type, Type>();

        /// <summary>
        /// Shared instances by implementation type: services and singletons.
        /// </summary>
        private static readonly Dictionary<Type, object> _shared = new Dictionary<Type, object>();

        private static Type[] _types;

        internal static void Install(IEnumerable<Type> types)
        {
            var concrete = types.Where(t => t.IsClass && !t.IsAbstract && !t.ContainsGenericParameters).ToArray();
            lock (_lock)
            {
                _types = concrete;
                _instancetypes.Clear();
            }
        }

        /// <summary>
        /// The class the factory makes for <paramref name="type"/>; null when none is installed.
        /// </summary>
        public static Type TryGetInstanceType(Type type)
        {
            lock (_lock)
            {
                if (!_instancetypes.TryGetValue(type, out var result))
                {
                    _types = _types ?? PartialTypeResolver.GetAllTypes().Where(t => t.IsClass && !t.IsAbstract && !t.ContainsGenericParameters).ToArray();
                    result = _types
                        .Where(t => PartialTypeResolver.IsAssignableFromLoadable(type, t))
                        .Select((t, index) => new { Type = t, Index = index, Priority = t.GetCustomAttribute<ObjectFactoryAttribute>(false)?.Priority ?? 0 })
                        .OrderByDescending(e => e.Priority)
                        .ThenBy(e => e.Index)
                        .FirstOrDefault()?.Type;
                    _instancetypes.Add(type, result);
                }

                return result;
            }
        }

        /// <summary>
        /// A new instance made with the constructor that takes <paramref name="arguments"/>, or
        /// the one instance of a singleton implementation.
        /// </summary>
        /// <exception cref="NotSupportedException">When no implementation is installed.</exception>
        public static T CreateInstance<T>(params object[] arguments)
        {
            if (!TryCreateInstance(out T result, arguments))
            {
                throw new NotSupportedException("E2141-01: object factory has no implementation of [" + typeof(T).FullName + "].");
            }

            return result;
        }

        public static void CreateInstance<T>(out T result, params object[] arguments)
        {
            result = CreateInstance<T>(arguments);
        }

        public static bool TryCreateInstance<T>(out T result, params object[] arguments)
        {
            var factory = typeof(T).GetCustomAttribute<ObjectFactoryAttribute>(false)?.Factory;
            object instance;
            if (factory != null)
            {
                var method = factory.GetMethod("CreateInstance", new[] { typeof(object[]) })
                    ?? throw new NotSupportedException("E2141-02: factory [" + factory.FullName + "] has no CreateInstance(object[]) method.");
                instance = Invoke(() => method.Invoke(GetShared(factory), new object[] { arguments }));
            }
            else
            {
                var type = TryGetInstanceType(typeof(T));
                if (type == null)
                {
                    result = default(T);
                    return false;
                }

                instance = type.GetCustomAttribute<ObjectFactoryAttribute>(false)?.Mode == ObjectFactoryMode.Singleton
                    ? GetShared(type, arguments)
                    : Create(type, arguments);
            }

            result = (T)instance;
            return true;
        }

        /// <summary>
        /// The instance of the implementation of <paramref name="type"/> that all callers share,
        /// made on the first request; null when no implementation is installed.
        /// </summary>
        public static object GetService(Type type)
        {
            var itype = TryGetInstanceType(type);
            return itype == null ? null : GetShared(itype);
        }

        public static T GetService<T>()
        {
            return (T)GetService(typeof(T));
        }

        public static bool TryGetService<T>(out T service)
        {
            service = GetService<T>();
            return service != null;
        }

        private static object GetShared(Type type, params object[] arguments)
        {
            lock (_lock)
            {
                if (!_shared.TryGetValue(type, out var instance))
                {
                    instance = Create(type, arguments);
                    _shared.Add(type, instance);
                }

                return instance;
            }
        }

        private static object Create(Type type, object[] arguments)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.CreateInstance;
            return Invoke(() => Activator.CreateInstance(type, flags, null, arguments, null));
        }

        /// <summary>
        /// Rethrows what a constructor or factory method threw, rather than its reflection wrapper.
        /// </summary>
        private static object Invoke(Func<object> call)
        {
            try
            {
                return call();
            }
            catch (TargetInvocationException ex) when (ex.InnerException != null)
            {
                ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
                throw;
            }
        }
    }
}
