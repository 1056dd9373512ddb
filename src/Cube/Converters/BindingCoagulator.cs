// ==========================================================================
// BindingCoagulator
// ==========================================================================

namespace Cube.Converters
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using Interface; using Interface.Consensus; using Interface.Network;

    /// <summary>
    /// Utility for merging descriptive structures.  Mostly done with bindings today.
    /// </summary>
    public class BindingCoagulator
    {
        // ---------------------------------------------------------------------
        //  bucket of similar items to merge
        class BindingTemplate
        {
            /// <summary>
            /// _already makes a repeated address a no-op, while _locations keeps the order in which
            /// each address was first seen.
            /// </summary>
            private HashSet<Address> _already =  new HashSet<Address>();
            private List<Address> _locations = new List<Address>();

            public readonly StorageBindingFlags Flags;
                   public long                  Generation;

            public BindingTemplate(StorageBindingFlags flags)
            {
                Flags = flags;
            }
            public void AddLocations(IEnumerable<Address> addresses)
            {
                foreach ( var address in addresses ) if (_already.Add(address) ) _locations.Add(address);
            }
            public IDataStorageBinding GetBinding()
            {
                // The new binding gets the accumulated location list, the template's flags and the
                // highest generation seen.
                return new DataStorageBinding(Flags, _locations) { Generation = Generation };
            }
            public void UpdateGeneration(long argument)
            {
                // Keeps the largest generation seen. Since the field starts at 0, inputs 3, 7, 5
                // leave 7, while inputs that are all negative leave 0.
                Generation = Math.Max(argument, Generation);
            }
        }

        // ---------------------------------------------------------------------
        //
        private readonly List<IDataStorageBinding> _bindings;

        // ---------------------------------------------------------------------
        public BindingCoagulator()
        {
            _bindings = new List<IDataStorageBinding>();
            // GetMasterResult splits bindings with this condition; WithCondition replaces it.
            Condition = b => b.IsAvailable();       // set the default condition
        }

        // ---------------------------------------------------------------------
        // construction utilities
        public              BindingCoagulator WithBinding(IDataStorageBinding binding)
        {
            // The do/while(false) runs the add once. A null binding is skipped, and returning this
            // lets calls chain.
            if (binding!=null) do
                _bindings.Add(binding);
            while(false); return this;
        }
        public              BindingCoagulator WithBindings(IEnumerable<IDataStorageBinding> bindings)
        {
            if (bindings != null) do
                _bindings.AddRange(bindings);
            while(false); return this;
        }
        public              BindingCoagulator WithCondition(Func<IDataStorageBinding, bool> condition)
        {
            Condition = condition;
            return this;
        }

        // the conditional function to select active bindings
        protected Func<IDataStorageBinding,bool> Condition { get; private set; }

        // ---------------------------------------------------------------------
        // bind construction
        public IEnumerable<IDataStorageBinding> GetMasterResult()
        {
            // Slot 0 collects bindings that pass Condition and slot 1 those that fail. A slot that
            // no binding reaches stays null and OfType drops it, so the result holds zero, one or
            // two bindings, with the passing group first. Example: A(passes, gen 3, x,y), B(fails,
            // gen 5, y) and C(passes, gen 4, z) give [None: x,y,z gen 4] then [Unavailable: y gen
            // 5].
            BindingTemplate[] temps = new BindingTemplate[2];

            foreach (var item in _bindings)
            { bool available = Condition(item);
               int index = available ? 0 : 1;
         // Unavailable groups get the Unavailable flag; available groups get no flags at all, even if
         // their inputs had flags set.
         StorageBindingFlags flags = available ? StorageBindingFlags.None : StorageBindingFlags.Unavailable;

               temps[index] = temps[index] ?? new BindingTemplate(flags);
               temps[index].AddLocations(item.Locations);
               temps[index].UpdateGeneration(item.Generation);
            }
            var result = temps
               .OfType<BindingTemplate>()
               .Select(e => e.GetBinding())
               .ToList();

            return result;
        }

        public IDataStorageBinding GetActiveBinding()
        {
            // Null when no binding is available, since the sequence below then yields nothing.
            return GetActiveBindings().FirstOrDefault();
        }

        public IEnumerable<IDataStorageBinding> GetActiveBindings()
        {
            // Filters with IsAvailable directly rather than Condition, and merges every available
            // binding into at most one result carrying the highest generation. Locations are
            // concatenated without removing duplicates. Nothing runs until the result is
            // enumerated, and the Where query is re-evaluated by each of Any, Max and SelectMany.
            var available = _bindings.Where(b => b.IsAvailable());
            if ( available.Any() )
            {
                var gen = available.Max(b => b.Generation);
                var loc = available.SelectMany(e => e.Locations);
                yield return new DataStorageBinding(loc) { Generation = gen };
            }
        }

        public IEnumerable<Address> GetActiveLocations()
        {
            return GetActiveBindings().SelectMany(b => b.Locations);
        }

        private IDataStorageBinding DeriveCompositeLogical()
        {
            // Unlike the methods above, this ignores availability and removes duplicate addresses,
            // and OfType skips null entries. It gives null rather than an empty binding when there
            // are no locations.
            var all = new HashSet<Address>(_bindings.OfType<IDataStorageBinding>().SelectMany(e => e.Locations)) ;

            return (all.Any()) ? new DataStorageBinding(all) : null;
        }
    }
}
