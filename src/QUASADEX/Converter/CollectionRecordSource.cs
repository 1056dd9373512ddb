/*
 * Wraps a caller's sequence of records as an IRecordSource by copying it into a list when
 * constructed, so later changes to the caller's sequence do not show up in GetRecords. The
 * non-generic form reports whatever record type it was given, and the generic form reports
 * typeof(T).
 */
using QUASADEX.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;

namespace QUASADEX.Converter
{
    public class CollectionRecordSource : IRecordSource
    {
        readonly List<object> _list;
        readonly Type _type;

        /// <summary>
        /// Only a null list throws; a null type is stored and later returned as it is by
        /// GetRecordType.
        /// </summary>
        public CollectionRecordSource(Type type, IEnumerable<object> list)
        {
            list = list ?? throw new ArgumentNullException();
            _list = list.ToList();
            _type = type;
        }

        public Type GetRecordType()
        {
            return _type;
        }

        public IEnumerable<object> GetRecords()
        {
            return _list;
        }
    }

    public class CollectionRecordSource<T> : IRecordSource
        where T : class
    {
        List<T> _list;

        public CollectionRecordSource(IEnumerable<T> list)
        {
            list = list ?? throw new ArgumentNullException();
            _list = list.ToList();
        }

        public Type GetRecordType()
        {
            return typeof(T);
        }

        public IEnumerable<object> GetRecords()
        {
            return _list;
        }
    }
}
