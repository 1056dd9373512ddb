/*
 * Plain holder describing a stored key: the key, its export and trust flags, persistence, labels,
 * sharing and bit length.
 */
namespace Security.Interfaces.KeyStores
{
    public class KeyInfo
    {
        public Key Key { get; set; }
        public bool AllowExport { get; set; }
        public bool IsTrusted { get; set; }
        public bool IsPersisted { get; set; }
        public string[] Labels { get; set; }
        public bool IsShared { get; set; }
        public int BitLength { get; set; }
    }
}
