/*
 * In-memory set of key objects indexed by key ID. Adding an object whose ID is already present
 * merges it into the existing entry instead of replacing it, so callers should keep using the
 * returned instance.
 */
using System.Collections.Generic;
using Security.Catalogs;
using Common;
using Security.Interfaces.Catalogs;

namespace Security.KeyStores
{
    internal class KeyCollection
    {
        private readonly Dictionary<byte[], KeyObject> _keys;

        /// <summary>
        /// This is the dictionary's live value view, so it reflects later Add and Remove calls.
        /// </summary>
        public IEnumerable<KeyObject> Keys => _keys.Values;

        public KeyCollection()
        {
            _keys = new Dictionary<byte[], KeyObject>(new ByteArrayComparer());
        }

        public KeyObject Add(KeyObject seo)
        {
            KeyObject e;
            
            var k = seo.KeyID;
            
            if (!_keys.TryGetValue(k, out e))
            {
                _keys.Add(k, e = seo);
            }
            else
            {
                // The existing entry absorbs the new one and stays the stored instance; the
                // argument is not added.
                e.Merge(seo);
            }

            return e;
        }

        public void Remove(KeyObject seo)
        {
            var k = seo.KeyID;
            // Removal goes by key ID only, so it also removes a different instance stored under
            // that ID.
            _keys.Remove(k);
        }

        public bool TryGetValue(byte[] keyid, out KeyObject seo)
        {
            return _keys.TryGetValue(keyid, out seo);
        }
    }
}
