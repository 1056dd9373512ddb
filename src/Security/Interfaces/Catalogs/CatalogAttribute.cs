namespace Security.Interfaces.Catalogs
{
    /// <summary>
    /// A key attribute in a catalog record; Kind is the number of a CatalogAttributeKind.
    /// </summary>
    public class CatalogAttribute
    {
        public int Kind { get; set; }
        public byte[] Value { get; set; }
    }
}
