/*
 * Adapts a sequence of engine record sets to IDataReader by walking one enumerator over the sets
 * and a second one over the records of the current set. Positioning is lazy. The first call to
 * Read, NextResult, FieldCount, RecordsAffected or GetSchemaTable opens the set enumerator and
 * moves it onto the first set, and Read creates the record enumerator when it is needed.
 * NextResult drops the record enumerator, so the next Read starts on the new set. The typed
 * getters all go through one check that needs a current record and a field index below the set's
 * field count, then cast or widen the boxed value.
 */
using SQL2DB.Diagnostics;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace SQL2DB.Client {
    using SQL2DB.Interfaces;
    using SQL2DB.PhysicalSchema;
    using SQL2DB.Records;

   /// <summary>
   /// VDB Data Reader.
   /// </summary>
   /// <threadsafety static="true" instance="false" />
    internal class VdbDataReader : IDataReader {
        /// <summary>
        /// Positioned on the current record set. It is null before the first positioning, when the
        /// sequence had no sets, and after Close.
        /// </summary>
        private IEnumerator<RecordSet> _itset = null;
        /// <summary>
        /// Enumerates the records of the current set. It is created by the first Read on a set and
        /// reset to null by NextResult, so each set starts from its first record.
        /// </summary>
        private IEnumerator<Record> _itrecord = null;
        private IEnumerable<RecordSet> _rset = null;
        /// <summary>
        /// Makes the set enumerator open only once, so repeated property reads do not restart on
        /// the first set.
        /// </summary>
        private bool _wasstarted = false;
        /// <summary>
        /// Set when NextResult runs out of sets or on Close. Once it is true, the initializer
        /// leaves the enumerators alone and NextResult returns false.
        /// </summary>
        private bool _closed = false;

        public int Depth {
            get { return 0; }
        }

        public bool IsClosed {
            get;
            private set;
        }

        public int RecordsAffected {
            get {
                int res = -1;
                if (!this.IsClosed) {
                    this.InitializeResultIterator();
                    // Reports the Count of the current set, or -1 when the reader is closed or
                    // there is no set.
                    res = _itset?.Current?.Count ?? -1;
                }
                return res;
            }
        }

        public int FieldCount {
            get {
                if (!IsClosed) {
                    InitializeResultIterator();
                }
                // Zero when there is no current set, which includes after Close.
                return this.CurrentSet?.FieldCount ?? 0;
            }
        }

        private RecordSet CurrentSet {
            get { return _itset == null ? null : _itset.Current; }
        }

        // ctor(s):
        public VdbDataReader(IDataEngineResult result) {
            _rset = result.RecordSets;
        }

        public DataTable GetSchemaTable() {
            if (!IsClosed) {
                InitializeResultIterator();
            }
            if (this.CurrentSet != null) {
                return new VdbSchemaTable(this.CurrentSet);
            }
            else {
                throw new Exception("no current recordset.");
            }
        }

        public bool NextResult() {
            this.InitializeResultIterator();

            _itrecord = null;
            if (!this._closed) {
                // Initialization already places the enumerator on the first set, so a call made
                // before any set has been read moves on to the second one. An empty sequence
                // leaves _itset null, which makes this test false and closes the reader.
                if (_itset?.MoveNext() ?? false) {
                    return true;
                }
                else {
                    _closed = true;
                    return false;
                }
            }
            else {
                return false;
            }

        }

        public bool Read() {
            this.InitializeResultIterator();

            // False without a current set: the sequence was empty, NextResult exhausted the sets,
            // or the reader was closed.
            if (_itset?.Current == null) {
                return false;
            }
            else {
                InitializeRecordIterator();

                // advance iterator:
                return _itrecord.MoveNext();
            }
        }

        /// <summary>
        /// Drops the iterators and marks the reader closed, so FieldCount and RecordsAffected no
        /// longer call the initializer afterwards.
        /// </summary>
        public void Close() {
            _closed = true;
            IsClosed = true;
            _itset = null;
            _itrecord = null;
            _rset = null;
        }

        public string GetName(int i) {
            // Names come from the current set's layout, so they can be read once a set is
            // positioned, even before the first Read.
            return _itset.Current.Layout.Fields[i].Name;
        }

        public int GetOrdinal(string name) {
            throw new NotImplementedException();
        }

        public Type GetFieldType(int i) {
            return _itset.Current.Layout.Fields[i].DataType.GetRuntimeType();
        }

        public bool GetBoolean(int i) {
            throw new NotImplementedException();
        }

        public byte GetByte(int i) {
            throw new NotImplementedException();
        }

        public long GetBytes(int i, long fieldOffset, byte[] buffer, int bufferoffset, int length) {
            // Copies from offset fo to the end of the value, capped at length. For a 10-byte value
            // with offset 4 and length 3, it copies min(6, 3) = 3 bytes and returns 3.
            int fo = (int)fieldOffset;
            byte[] src = ValidateRecordValue<byte[]>(i);
            int copylen = src.Length - fo;
            if (copylen > length)
                copylen = length; 
            Array.Copy(src, fo, buffer, bufferoffset, copylen);
            return copylen;
        }

        public char GetChar(int i) {
            throw new NotImplementedException();
        }

        public long GetChars(int i, long fieldoffset, char[] buffer, int bufferoffset, int length) {
            throw new NotImplementedException();
        }

        public IDataReader GetData(int i) {
            throw new NotImplementedException();
        }

        public string GetDataTypeName(int i) {
            throw new NotImplementedException();
        }

        public DateTime GetDateTime(int i) {
            return ValidateRecordValue<DateTime>(i);
        }

        public decimal GetDecimal(int i) {
            throw new NotImplementedException();
        }

        public double GetDouble(int i) {
            return ValidateRecordValue<double>(i);
        }

        public float GetFloat(int i) {
            throw new NotImplementedException();
        }

        public Guid GetGuid(int i) {
            throw new NotImplementedException();
        }

        public short GetInt16(int i) {
            throw new NotImplementedException();
        }

        public int GetInt32(int i) {
            return ValidateRecordValue<Int32>(i);
        }

        public long GetInt64(int i) {
            return ValidateRecordValue<Int64>(i);
        }

        public string GetString(int i) {
            return ValidateRecordValue<String>(i);
        }

        public object GetValue(int i) {
            ValidateRecordField(i);
            // Returns the raw boxed value, including null, whereas the typed getters throw on
            // null.
            return _itrecord.Current[i];
        }

        public int GetValues(object[] values) {
            if (_itrecord == null || _itrecord.Current == null) {
                throw new Exception("no current record.");
            }
            // Fills only as many slots as both the array and the current set allow. An array of 3
            // against 5 fields copies 3 values and returns 3.
            int n = Math.Min(values.Length, _itset.Current.FieldCount);
            for (int i = 0; i < n; i++) {
                values[i] = _itrecord.Current[i];
            }
            return n;
        }

        public bool IsDBNull(int i) {
            ValidateRecordField(i);
            // A null in the record is what this reader treats as a database null.
            return _itrecord.Current[i] == null;
        }

        public object this[string name] {
            get {
                throw new NotImplementedException();
            }
        }

        public object this[int i] {
            get {
                throw new NotImplementedException();
            }
        }

        public void Dispose() {
            this.Close();
        }

        // helpers:

        private void InitializeResultIterator() {
            // Runs the positioning once. An empty sequence leaves _itset null rather than an
            // enumerator with no current item, and the null checks elsewhere rely on that.
            if (!this._closed) {
                if (!this._wasstarted) {
                    this._wasstarted = true;
                    this._itset = this._rset.GetEnumerator();
                    if (!this._itset.MoveNext()) {
                        this._itset = null;
                    }
                }
            }
        }

        private void InitializeRecordIterator() {
            if (_itrecord == null) {
                _itrecord = _itset.Current.GetEnumerator();
            }
        }

        /// <summary>
        /// A null value is rejected rather than converted, and an exact type match is unboxed
        /// directly. Otherwise TryPromoteValue gets one chance to widen the value before
        /// IncompatibleDataTypeException is thrown. For example, GetInt64 on a field holding Int32
        /// 7 returns 7L.
        /// </summary>
        private T ValidateRecordValue<T>(int i) {
            ValidateRecordField(i);
            object o = _itrecord.Current[i];
            if (o == null) {
                throw new RecordFieldNullException("E2151-27: record value NULL cannot be converted into [" + typeof(T).Name + "].");
            }
            if (o is T) {
                return (T)o;
            }
            else if (this.TryPromoteValue(typeof(T), ref o)) {
                return (T)o;
            }
            else {
                throw new IncompatibleDataTypeException(typeof(T), o.GetType());
            }
        }

        /// <summary>
        /// Only Int32 to Int64 is widened. Every other pair returns false and leaves the value
        /// unchanged.
        /// </summary>
        private bool TryPromoteValue(Type type, ref object value) {
            bool res = false;
            if (type == typeof(Int64)) {
                if (value is Int32) {
                    // The value is unboxed as int before widening, because unboxing a boxed Int32
                    // straight to long throws InvalidCastException.
                    value = (long)(int)value;
                    res = true;
                }
            }
            return res;
        }

        private void ValidateRecordField(int i) {
            if (_itrecord == null || _itrecord.Current == null) {
                throw new ClientException(DB_STATUS.E_DATA_RECORD_NONE, "no current record.");
            }
            // Checks i against the current set's FieldCount, not against the record's own length.
            if (!(i < _itset.Current.FieldCount)) {
                throw new ClientException(DB_STATUS.E_DATA_FIELD_INDEX_INVALID, "bad field index.");
            }
        }
    }
}
