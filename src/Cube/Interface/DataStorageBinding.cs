using Common;
using Cube.Interface.Consensus;
using Cube.Interface.Network;
using System.Collections.Generic;
using System.Linq;

namespace Cube.Interface
{
    /// <summary>
    /// Reports set of known stream replication candidates.
    /// </summary>
    /// <remarks>
    /// Replication candidates may or may not be available from consensus. No replication
    /// state information is reported, since no such state information of replication 
    /// storage is available from consensus protocol.
    /// </remarks>
    public class DataStorageBinding : IDataStorageBinding
    {
        /// <summary>
        /// Initializes an empty storage binding instance, 
        /// </summary>
        public DataStorageBinding() { }

        /// <summary>
        /// Initializes storage binding instance from given address arguments.
        /// </summary>
        /// <param name="arguments">Address arguments to initialize.</param>
        public DataStorageBinding(IEnumerable<Address> arguments)
        {
            // Duplicates are removed here only; the order of the result is not defined, and the
            // generation stays 0.
            Locations = new HashSet<Address>(arguments).ToArray();
        }

        /// <summary>
        /// Initializes storage binding instance from given address arguments.
        /// </summary>
        /// <param name="flags">Storage Binding Flags to initialize.</param>
        /// <param name="generation">Generation timestamp to initialize.</param>
        /// <param name="arguments">Address arguments to initialize.</param>
        public DataStorageBinding(StorageBindingFlags flags, long generation, IEnumerable<Address> arguments)
        {
            Flags = flags;
            Generation = generation;
            // The other constructors keep duplicates and the argument order.
            Locations = arguments.ToArray();
        }

        /// <summary>
        /// Initializes storage binding instance from given address arguments.
        /// </summary>
        /// <param name="flags">Storage Binding Flags to initialize.</param>
        /// <param name="arguments">Address arguments to initialize.</param>
        public DataStorageBinding(StorageBindingFlags flags, IEnumerable<Address> arguments)
        {
            Flags = flags;
            Locations = arguments.ToArray();
        }

        /// <summary>
        /// Initializes storage binding instance from given address arguments.
        /// </summary>
        /// <param name="flags">Storage Binding Flags to initialize.</param>
        /// <param name="arguments">Address arguments to initialize.</param>
        public DataStorageBinding(StorageBindingFlags flags, params Address[] arguments)
        {
            Flags = flags;
            // The params array is stored as it is, so later changes to the caller's array show up
            // in Locations.
            Locations = arguments;
        }

        /// <summary>
        /// Initializes storage binding instance from given address arguments.
        /// </summary>
        /// <param name="flags">Storage Binding Flags to initialize.</param>
        /// <param name="arguments">Byte list arguments to initialize.</param>
        public DataStorageBinding(StorageBindingFlags flags, params byte[][] arguments)
        {
            Flags = flags;
            Locations = arguments.Select(e => AddressFactory.LoadAddress(e)).ToArray();
        }

        /// <summary>
        /// Initializes storage binding instance from given address arguments.
        /// </summary>
        /// <param name="flags">Storage Binding Flags to initialize.</param>
        /// <param name="binding">Storage binding item to initialize.</param>
        public DataStorageBinding(StorageBindingFlags flags, IDataStorageBinding binding)
        {
            Flags = flags;
            // A null Locations on the source becomes an empty array, so this never yields null.
            Locations = binding.Locations?.ToArray() ?? new Address[0];
        }

        /// <summary>
        /// Initializes storage binding instance from given address arguments.
        /// </summary>
        /// <param name="address">Address to initialize.</param>
        public DataStorageBinding(Address address) : this(new [] { address }) { }

        /// <summary>
        /// Clones an storage binding instance from given implementation,
        /// </summary>
        /// <param name="binding">Binding instance to clone.</param>
        /// <returns>Cloned instance, or null.</returns>
        public static DataStorageBinding Clone(IDataStorageBinding binding)
        {
            // Null is returned for a null or empty binding. The result is deduplicated, keeps the
            // generation, and drops Flags and ContentLength.
            DataStorageBinding r = null;
            var arguments = binding?.Locations ?? new Address[0];
            if (arguments.Any()) {
                r = new DataStorageBinding(arguments) { Generation = binding.Generation };
            }
            return r;
        }

        public override string ToString()
        {
            string t;
            // Generation is read as UTC ticks. A value of zero or less means no generation;
            // otherwise the age is shown, for example "T-1.500s".
            if (0L < Generation)
            {
                var dt = System.DateTime.UtcNow - new System.DateTime(Generation, System.DateTimeKind.Utc);
                var s = dt.TotalSeconds;
                t = $"T-{s:0.000}s";
            }
            else { t = "(no)"; }

            // This throws if Locations is null, which is the case for a default-constructed
            // instance.
            var l = Locations.Select(a => a.To7String()).ToSeparatorList();
            return $"StorageBinding({((int)Flags).ToString("X4")}, {t}, {l})";
        }

        /// <summary>
        /// Gets or sets storage binding flags describing how addresses were resolved.
        /// </summary>
        public StorageBindingFlags Flags { get; set; }

        /// <summary>
        /// Gets or sets generation timestamp (UTC ticks) of binding.
        /// </summary>
        public long Generation { get; set; }

        /// <summary>
        /// Gets or sets content length in bytes, if captured from source.
        /// </summary>
        public long ContentLength { get; set; }

        /// <summary>
        /// Gets or sets stream replication candidate addresses.
        /// </summary>
        public Address[] Locations { get; set; }
    }
}
