/*
 * Resolves an argument into strings, and WithLocations returns a finder over the given locations.
 */
namespace DORLERIA.Repositories {
    using DORLERIA;
    using Common;

    using System.Collections.Generic;

    [ObjectFactory]
    public interface IRepositoryFinder {
        string[] Resolve(string argument);

        IRepositoryFinder WithLocations(IEnumerable<string> locations);
    }
}
