/*
 * Treats two catalog objects as equal when a factory-created storage converter maps both to
 * storage URIs that compare equal with ==.
 */
namespace QUASADEX.Comparers {
    using Common;
    using QUASADEX.Interfaces.Converter;

    public class CatalogComparer {

        /// <status>Implemented (preliminary)</status>
        public bool AreEqualCatalogs(object lobj, object robj) {
            ObjectFactory.CreateInstance(out IStorageConverter sc);
            var lu = sc.ConvertToStorageURI(lobj);
            var ru = sc.ConvertToStorageURI(robj);
            return lu == ru;
        }

    }
}
