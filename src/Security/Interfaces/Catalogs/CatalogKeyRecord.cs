namespace Security.Interfaces.Catalogs
{
    /// <summary>
    /// One key as a catalog stores it: the key identifier, the private or the public key material,
    /// the labels, qualifiers and attributes, and the kind of key object to load it into.
    /// </summary>
    public class CatalogKeyRecord
    {
        public byte[] KeyID { get; set; }
        public byte[] PrivateKey { get; set; }
        public byte[] PublicKey { get; set; }
        public string[] Labels { get; set; }
        public string[] Qualifiers { get; set; }
        public CatalogAttribute[] Attributes { get; set; }
        public object KeyKind { get; set; }
    }
}
