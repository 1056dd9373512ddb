/*
 * Maps types to transition tables; each add and lookup locks the dictionary itself, so calls from
 * several threads never run against it at the same time.
 */
using Common.ParserFramework.Abstract;
using System;
using System.Collections.Generic;

namespace Common.ParserFramework
{
    internal class TransitionTableCache
    {
        private readonly Dictionary<System.Type, Abstract.ITable> _table;

        public TransitionTableCache()
        {
            this._table = new Dictionary<System.Type, Abstract.ITable>();
        }

        public void Add(Type type, Abstract.ITable table)
        {
            lock (this._table)
            {
                // Indexer assignment replaces any table already stored for the same type instead
                // of throwing.
                this._table[type] = table;
            }
        }

        public bool TryGetTable(System.Type type, out Abstract.ITable result)
        { 
            lock (this._table)
            {
                return this._table.TryGetValue(type, out result);
            }
        }
    }
}
