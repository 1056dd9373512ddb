/*
 * Collects the distinct locations of available bindings that pass an optional address filter.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Linq;
using Cube.Interface;
using Cube.Interface.Consensus;
using Cube.Interface.Network;

#endregion

namespace Cube.Converters
{
    /// <summary>
    /// Utilities to manipulate a group of consensus bindings.
    /// </summary>
    public static class BindingConverter
    {
        public static IEnumerable<Address> GetAvailableLocations(IEnumerable<IDataStorageBinding> bindings, Func<Address, bool> filter = null)
        {
            // With no filter every address passes. The HashSet drops repeats, so an address found
            // in two bindings appears once.
            var f = filter ?? (a => true);
            return new HashSet<Address>(bindings.Where(b => b.IsAvailable())
                .SelectMany(b => b.Locations).Where(f));
        }
    }
}
