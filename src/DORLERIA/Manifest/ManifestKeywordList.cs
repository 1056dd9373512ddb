/*
 * Collects manifest keywords keyed by their normalized text, so keywords that normalize alike
 * share one slot. The last keyword added for a slot supplies the stored details. Enumeration
 * yields the stored keywords in the order in which _keywords yields the normalized keys.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using DORLERIA.Publications.Data;
using DORLERIA.Converters;
using Common.Collections;
using Common;

namespace DORLERIA.Manifest
{
    public class ManifestKeywordList : IEnumerable<ManifestKeyword>
    {
        public ManifestKeywordList()
        {
            this._keywords = new OrderedSet<string>(System.StringComparer.InvariantCulture);
            this._infos = new Dictionary<string, ManifestKeyword>(System.StringComparer.InvariantCulture);
        }

        public int Count => this._keywords.Count;
        public IEnumerable<string> Keywords => this._keywords;

        public bool Add(ManifestKeyword keyword)
        {
            keyword = keyword ?? throw new System.ArgumentNullException(nameof(keyword));

            var normal = AnchorDataConverter.NormalizeKeyword(keyword.Text, keyword.IsCaseSensitive);

            // Returns true even when the normalized key was already present.
            this._keywords.Add(normal);
            // For a duplicate key, indexer assignment replaces the earlier keyword instead of
            // throwing.
            this._infos[normal] = keyword;

            return true;
        }

        public void AddRange(IEnumerable<ManifestKeyword> enumerable)
        {
            foreach (var item in enumerable)
            {
                this.Add(item);
            }
        }

        public void Clear()
        {
            this._keywords.Clear();
            this._infos.Clear();
        }

        public IEnumerator<ManifestKeyword> GetEnumerator()
        {
            // Takes a snapshot with ToList, so the list may be changed while the caller is
            // enumerating.
            return this._keywords.Select(k => this._infos[k]).ToList().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        private readonly OrderedSet<string> _keywords;
        private readonly Dictionary<string, ManifestKeyword> _infos;
    }
}
