/*
 * Keeps the catalog records for one information entry, newest per content key and ordered by
 * update time, and exposes the newest overall as Current.
 */
using Common;
using QUASADEX.Commands;
using QUASADEX.Commands.Catalog.Results;
using QUASADEX.Commands.Publication.Elements;
using static QUASADEX.Converter.CommonConverters;
using QUASADEX.Extensions;
using QUASADEX.Identity.Abstract;
using QUASADEX.Identity.Operations;
using QUASADEX.Interfaces;
using QUASADEX.StereoTypes;
using QUASADEX.StereoTypes.Information;
using QUASADEX.Trust;
using QUASADEX.Trust.Statements;
using System;
using System.Collections.Generic;
using System.Linq;

namespace QUASADEX.Identity.Information
{
    internal class InformationRecordCollection
    {
        public InformationRecordCollection()
        {
            _recordlist = new SortedList<DateTime, CatalogResultItem>();
            _contentkeymap = new Dictionary<BinaryIdentifier, CatalogResultItem>();
        }
        public CatalogResultItem Current { get; private set; }
        public IEnumerable<object> Results => ReadResults();

        public bool AddRecord(CatalogResultItem record)
        {
            bool result = false;
            lock (_syncroot)
            {
                // A record is accepted only for an unseen content key, or when it is newer than
                // the record stored for that key. Equal or older times are ignored.
                if (!_contentkeymap.TryGetValue(record.ContentKey, out var current) || current.UpdateTime < record.UpdateTime)
                {
                    _contentkeymap[record.ContentKey] = record;
                    // The list is keyed by time, so a record with the same update time as another
                    // replaces it in the ordered list.
                    _recordlist[record.UpdateTime] = record;
                    // The last list entry has the latest time. Example: holding A at t=10, adding
                    // B under another key at t=5 leaves Current at A and returns false.
                    current = _recordlist.Last().Value;
                    if (Current != current)
                    {
                        Current = current;
                        result = true;
                    }
                }
            }
            return result;
        }
        public IEnumerable<object> ReadResults()
        {
            // Returns a filtered snapshot list of the current record's descriptor items, or an
            // empty list when no record has been accepted.
            return Current?.Descriptor.Items.Where(e => InformationFiltering.IsInformationPublicationElement.Invoke(e)).ToList()
                ??
                new List<object>();
        }

        private readonly object _syncroot = new object();
        private readonly SortedList<DateTime, CatalogResultItem> _recordlist;
        private readonly Dictionary<BinaryIdentifier, CatalogResultItem> _contentkeymap;
    }
}
