using System;

namespace BRIVOTEC.Network.Services.Resolver
{
    /// <summary>
    /// Service entry-adapter representing a specific network path.
    /// </summary>
    public class ServiceAdapterEntry
    {
        /// <summary>
        /// Default lifetime of entries as 60 seconds.
        /// </summary>
        public const double DefaultLifeTime = 60.0f;

        /// <summary>
        /// Constructs a new instance.
        /// </summary>
        /// <param name="address">Adapter address.</param>
        public ServiceAdapterEntry(NetworkAddress address)
        {
            AdapterAddress = address ?? throw new ArgumentNullException(nameof(address));
        }

        /// <summary>
        /// Gets the remote node entry-adapter physical <see cref="NetworkAddress"/>.
        /// </summary>
        /// <value>Adapter address.</value>
        public NetworkAddress AdapterAddress { get; }

        /// <summary>
        /// Gets or sets the adapter state.
        /// </summary>
        /// <value>Adapter state.</value>
        public ServiceAdapterState State { get; set; }

        /// <summary>
        /// Gets the termination time.
        /// </summary>
        /// <value>Termination time, defaulted to <c>DateTime.MinValue</c> leading to initial lifetime expiration upon creation.</value>
        public DateTime ExpirationTime { get; private set; }

        /// <summary>
        /// Sets the service endpoint expiration time.
        /// </summary>
        /// <param name="argument">Time value, will be validated as default.</param>
        /// <returns>True iff logically changed.</returns>
        public bool SetExpirationTime(DateTime argument)
        {
            bool result = false;

            // The default DateTime means "use the default lifetime". For example, a call at
            // 12:00:00 UTC sets 12:01:00 UTC.
            if (default(DateTime) == argument)
            {
                // DefaultLifeTime comes from a float literal, but 60 is exact in both float and
                // double, so this adds exactly 60 seconds.
                argument = DateTime.UtcNow.AddSeconds(DefaultLifeTime);
            }

            // Expiration only ever moves later. An earlier or equal time is ignored and the call
            // returns false. Because the start value is DateTime.MinValue, the first call always
            // succeeds.
            if (ExpirationTime < argument)
            {
                ExpirationTime = argument;
                result = true;
            }

            return result;
        }
    }
}
