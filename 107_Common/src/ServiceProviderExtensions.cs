using System;

namespace Common
{
    /// <summary>
    /// Typed access to <see cref="IServiceProvider"/>: GetService requires the service, TryGetService
    /// tolerates its absence.
    /// </summary>
    public static class ServiceProviderExtensions
    {
        /// <exception cref="NotSupportedException">When the provider does not offer the service.</exception>
        public static T GetService<T>(this IServiceProvider provider)
        {
            if (!provider.TryGetService(out T service))
            {
                throw new NotSupportedException("E2141-03: service [" + typeof(T).FullName + "] is unavailable from [" + provider + "].");
            }

            return service;
        }

        public static void GetService<T>(this IServiceProvider provider, out T service)
        {
            service = provider.GetService<T>();
        }

        /// <summary>
        /// The service, or null when the provider does not offer it.
        /// </summary>
        public static T TryGetService<T>(this IServiceProvider provider)
        {
            provider.TryGetService(out T service);
            return service;
        }

        public static bool TryGetService<T>(this IServiceProvider provider, out T service)
        {
            service = provider.GetService(typeof(T)) is T found ? found : default(T);
            return service != null;
        }
    }
}
