/*
 * Collects the given repository URIs without duplicates and resolves an argument against them by
 * blocking on the CUBE finder; WithLocations returns the same instance for chaining.
 */
using Common;
using DORLERIA.Repositories;
using DRATAVEL.Network;
using System.Collections.Generic;

namespace DORLERIA.Drivers.CUBE
{
    [ObjectFactory]
    internal class RepositoryFinder : IRepositoryFinder
    {
        readonly Common.Collections.OrderedSet<string> _givenuris = [];

        public string[] Resolve(string argument) => CubeRepositoryFinder.Resolve(argument, [.. _givenuris]).Result;

        public IRepositoryFinder WithLocations(IEnumerable<string> locations)
        {
            _givenuris.AddRange(locations);
            return this;
        }
    }
}
