/*
 * Lists a service catalog's publications for management queries, either through Query or through
 * the static Read snapshot. The catalog is flattened into one row per binding of each publication,
 * under each service name. An empty path returns a self record with this accessor's type name plus
 * the "ServicePublication" collection name. That segment returns the rows themselves, and any
 * other segment throws out of Query.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BRIVOTEC.MIF.Abstract;
using BRIVOTEC.MIF.Data.Network;
using BRIVOTEC.Network.Abstract;
using MIF;
using MIF.Converters;
using MIF.Data;
using Common;
using BRIVOTEC.MIF.Network;

namespace BRIVOTEC.MIF.Accessors
{
    class ServiceCatalogMIAccessor : IMIComponentAccessor
    {
        /// <summary>
        /// ToList walks the catalog once and returns a detached list. The propertyname argument
        /// does not affect the result.
        /// </summary>
        public static Catalog Read(IServiceCatalog catalog, string propertyname = null)
        {
            var result = new Catalog();
            result.Services = EnumerateServices(catalog).ToList();

            return result;
        }

        /// <summary>
        /// Lazy: the catalog is read only as the sequence is enumerated. Each binding gives one
        /// row, so a publication with 3 bindings yields 3 rows, and one with no bindings yields
        /// none.
        /// </summary>
        static IEnumerable<ServicePublicationMI> EnumerateServices(IServiceCatalog catalog)
        {
            foreach (var sname in catalog.Names)
            {
                foreach (var sep in catalog.Read(sname))
                {
                    foreach (var ep in sep.Bindings)
                    {
                        var result = new ServicePublicationMI();
                        result.ServiceAddress = sep.ServiceAddress.ToString();
                        result.AdapterAddress = ep.AdapterAddress.ToString();
                        result.Origin = sep.Origin.ToString();
                        result.Expires = sep.ExpirationTime;
                        result.Name = sname;

                        yield return result;
                    }
                }
            }
        }

        protected IServiceCatalog Catalog { get; }

        public ServiceCatalogMIAccessor(IServiceCatalog catalog)
        {
            Catalog = catalog ?? throw new ArgumentNullException(nameof(catalog));
        }

        /// <summary>
        /// No try/catch here, so an unsupported segment throws out of Query instead of filling
        /// ErrorMessage.
        /// </summary>
        public Task<MIResult> Query(MIQuery query)
        {
            var result = new MIResult();
            var analyzer = new MIQueryAnalyzer(query);
            result.Origin = GetType().Name;

            if (analyzer.NumberOfSegments == 0)
            {
                result = result
                    .WithRecordSet(GetSelfRS())
                    .WithRecordSet(GetCollectionRS());
            }
            else
            {
                var next = analyzer.Names.First();

                switch (next)
                {
                    case "ServicePublication":

                        result = result
                            .WithRecordSet(GetCatalogRS());

                        break;

                    default:
                        throw new NotSupportedException($"E4126-02: service catalog does not support collection {next.Quote()}.");
                }
            }

            return Task.FromResult(result);
        }

        public MIRecordSet GetSelfRS()
        {
            return MIRecordSetFactory.CreateSelf(new ServiceCatalogMI
            {
                Implementation = this.GetType().AssemblyQualifiedName
            });
        }

        public MIRecordSet GetCollectionRS()
        {
            return MIRecordSetFactory.CreateCollection(
                new MICollection("ServicePublication"));
        }

        /// <summary>
        /// Public so that NetworkAdapterMIAccessor can reuse these rows for its "ServiceCatalog"
        /// query.
        /// </summary>
        public MIRecordSet GetCatalogRS()
        {
            return MIRecordSetFactory.Create("ServicePublication", EnumerateServices(Catalog));
        }
    }
}
