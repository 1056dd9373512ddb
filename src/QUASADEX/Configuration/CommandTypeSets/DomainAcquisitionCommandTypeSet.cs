/*
 * Builds the domain acquisition type set from three smaller sets plus the acquisition request and
 * response types. It merges them itself with LINQ rather than through CompositeTypeSetHelper.
 */
using QUASADEX.Commands.Identity.Acquisition;
using Common;
using System;
using System.Collections.Generic;
using System.Linq;

namespace QUASADEX.Configuration.CommandTypeSets
{
    public class DomainAcquisitionCommandTypeSet : ICompositeTypeSet
    {
        public IEnumerable<ITypeSet> GetTypeSets()
        {
            yield return new MinimalCommandTypeSet();

            yield return new MinimalContentTypeSet();

            // Fully qualified because the InterfaceTypeSets namespace is not imported in this
            // file.
            yield return new QUASADEX.Configuration.InterfaceTypeSets.SessionInitiationCommandTypeSet();
        }

        public IEnumerable<Type> GetTypes()
        {
            // SelectMany flattens the member sets in order, and Union then drops repeated Type
            // entries while keeping each first occurrence. A type found in two member sets, or
            // also listed in GetAdditionalTypes, therefore appears once.
            return GetTypeSets()
                .SelectMany(e => e.GetTypes())
                .Union(GetAdditionalTypes());
        }

        public IEnumerable<Type> GetAdditionalTypes()
        {
            yield return typeof(DomainAcquisitionRequest);
            yield return typeof(DomainAcquisitionResponse);
        }
    }
}
