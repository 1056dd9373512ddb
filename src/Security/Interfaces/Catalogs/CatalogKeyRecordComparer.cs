using System.Linq;
using Common;

namespace Security.Interfaces.Catalogs
{
    /// <summary>
    /// Compares catalog records by content, so that writing back an unchanged record leaves the
    /// catalog as it is.
    /// </summary>
    public static class CatalogKeyRecordComparer
    {
        public static new bool Equals(object a, object b)
        {
            var x = a as CatalogKeyRecord;
            var y = b as CatalogKeyRecord;
            if (x == null || y == null) return object.Equals(a, b);
            var bytes = new ByteArrayComparer();
            return bytes.Equals(x.KeyID, y.KeyID)
                && bytes.Equals(x.PrivateKey, y.PrivateKey)
                && bytes.Equals(x.PublicKey, y.PublicKey)
                && (x.Labels ?? new string[0]).SequenceEqual(y.Labels ?? new string[0])
                && (x.Qualifiers ?? new string[0]).SequenceEqual(y.Qualifiers ?? new string[0])
                && (x.Attributes ?? new CatalogAttribute[0]).Select(e => e.Kind).SequenceEqual((y.Attributes ?? new CatalogAttribute[0]).Select(e => e.Kind))
                && (x.Attributes ?? new CatalogAttribute[0]).Select(e => e.Value).SequenceEqual((y.Attributes ?? new CatalogAttribute[0]).Select(e => e.Value), bytes)
                && object.Equals(x.KeyKind, y.KeyKind);
        }
    }
}
