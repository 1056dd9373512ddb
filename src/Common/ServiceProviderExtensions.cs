using System;

namespace Common
{
    /// <summary>
    /// Typed access to a service provider's services.
    /// </summary>
    public static class ServiceProviderExtensions
    {
        /// <summary>
        /// The service of type T, or the default when the provider has none.
        /// </summary>
        public static T GetService<T>(this IServiceProvider sp) => sp.TryGetService<T>();

        /// <summary>
        /// The service of type T; throws when the provider has none.
        /// </summary>
        public static void GetService<T>(this IServiceProvider sp, out T service)
        {
            if (!sp.TryGetService(out service))
                throw new InvalidOperationException("E2262-03: service [" + typeof(T).Name + "] is not provided by [" + sp + "].");
        }

        public static T TryGetService<T>(this IServiceProvider sp) => sp.TryGetService(out T service) ? service : default(T);

        public static bool TryGetService<T>(this IServiceProvider sp, out T service)
        {
            var o = sp?.GetService(typeof(T));
            service = o is T t ? t : default(T);
            return o is T;
        }
    }
}
