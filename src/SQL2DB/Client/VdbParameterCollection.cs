/*
 * Stores parameters twice: in a dictionary keyed by name for lookup, and in a list for insertion
 * order and index access. Both hold the same Entry objects, so replacing a parameter inside an
 * Entry shows through both views without touching either container. Reads and writes of the
 * containers lock SyncRoot. Add ties each parameter to this collection, so later value changes
 * reach the owning command.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Common;

namespace SQL2DB.Client {
   using SQL2DB.Diagnostics;
   using SQL2DB.PhysicalSchema;

   internal class VdbParameterCollection : IDataParameterCollection, IEnumerable<IDbDataParameter> {

      /// <summary>
      /// Mutable holder shared by _dictionary and _list, so a replacement made through either the
      /// name path or the index path is seen by both.
      /// </summary>
      private class Entry {

         public VdbParameter Parameter {
            get;
            private set;
         }

         public Entry(VdbParameter p) {
            this.Parameter = p;
         }

         public void Update(VdbParameter p) {
            this.Parameter = p;
         }
      }


      private readonly Dictionary<string, Entry> _dictionary;
      private readonly List<Entry> _list;
      /// <summary>
      /// The command told about value changes. It is null when the collection was built with the
      /// parameterless constructor.
      /// </summary>
      private readonly VdbCommand _cmd;

      // Public

      public int Count {
         get { return _list.Count; }
      }

      public bool IsSynchronized {
         // Reports true because members lock SyncRoot, though the enumerators do not take the
         // lock.
         get { return true; }
      }

      public object SyncRoot {
         get;
         private set;
      }

      public object this[string name] {
         get {
            return GetParameterByName(name);
         }
         set {
            SetParameterByName(name, value);
         }
      }

      public object this[int index] {
         get {
            lock (SyncRoot) {
               return _list[index].Parameter;
            }
         }
         set {
            lock (SyncRoot) {
               // Only the parameter inside the entry is replaced. The dictionary key stays the
               // name the entry was added under, and the new parameter is not given this
               // collection as its parent.
               _list[index].Update((VdbParameter)value);
            }
         }
      }

      public VdbParameterCollection() {
         this.SyncRoot = new object();
         _dictionary = new Dictionary<string, Entry>();
         _list = new List<Entry>();
      }

      internal VdbParameterCollection(VdbCommand cmd)
         : this() {
         _cmd = cmd;
      }

      public bool Contains(string name) {
         lock (this.SyncRoot) {
            return _dictionary.ContainsKey(name);
         }
      }

      public int IndexOf(string parameterName) {
         throw new NotImplementedException();
      }

      public void RemoveAt(string parameterName) {
         throw new NotImplementedException();
      }

      public int Add(object value) {
         int n;
         Entry e;
         VdbParameter vp = value as VdbParameter;

         if (vp != null) {
            // check vp:
            if (string.IsNullOrEmpty(vp.ParameterName)) {
               throw new VdbParameterException(DB_STATUS.E_PARAMETER_NAME_REQUIRED, "E4221-45: parameter name must be set before adding to collection.");
            }
            // associate parameter with collection
            vp.SetParent(this);

            // SetParent runs before this lock, so a parameter object already in any collection is
            // rejected there. A different parameter whose name is already taken is rejected below.
            lock (this.SyncRoot) {
               // check dictionary
               if (_dictionary.ContainsKey(vp.ParameterName)) {
                  throw new VdbParameterException(DB_STATUS.E_PARAMETER_NAME_ALREADY, "E4221-46: collection already contains parameter " + vp.ParameterName.Quote() + ".");
               }
               // add parameter now:
               n = _list.Count;
               // n is the new entry's index: with two parameters already present, Add returns 2.
               e = new Entry(vp);
               _dictionary.Add(vp.ParameterName, e);
               _list.Add(e);
            }
         }
         else {
            // Null or any other type is refused, since names and parent links exist only on
            // VdbParameter.
            throw new VdbParameterException(DB_STATUS.E_PARAMETER_OBJECT_REQUIRED, "E4221-47: expected [VdbParameter] argument, got [" + (value == null ? null : value.ToString()) + "].");
         }
         return n;
      }

      public void Clear() {
         lock (this.SyncRoot) {
            // Both containers are emptied together, so name lookup and index access stay in step.
            _list.Clear();
            _dictionary.Clear();
         }
      }

      public bool Contains(object value) {
         throw new NotImplementedException();
      }

      public int IndexOf(object value) {
         throw new NotImplementedException();
      }

      public void Insert(int index, object value) {
         throw new NotImplementedException();
      }

      public bool IsFixedSize {
         get {
            throw new NotImplementedException();
         }
      }

      public bool IsReadOnly {
         get { return false; }
      }

      public void Remove(object value) {
         throw new NotImplementedException();
      }

      public void RemoveAt(int index) {
         throw new NotImplementedException();
      }

      public void CopyTo(Array array, int index) {
         throw new NotImplementedException();
      }

      // Internal
      internal object GetParameterByName(string name) {
         Entry e;
         VdbParameter p;
         lock (this.SyncRoot) {
            // A missing name is an error here rather than a null result. Callers that only probe
            // should test Contains first.
            if (!_dictionary.TryGetValue(name, out e)) {
               throw new ArgumentException("E4221-48: collection does not contain parameter " + name.Quote() + ".");
            }
            p = e.Parameter;
         }
         return p;
      }

      public void SetParameterByName(string name, object value) {
         Entry e;
         VdbParameter p = value as VdbParameter;
         // A value that is not a VdbParameter is ignored without an error.
         if (p != null) {
            lock (this.SyncRoot) {
               // An existing entry is replaced in place and keeps its key and position. Otherwise
               // Add keys the parameter by its own ParameterName, not by the name passed in. Add
               // re-enters the SyncRoot lock, which Monitor allows on the same thread.
               if (_dictionary.TryGetValue(name, out e)) {
                  // update parameter, entry exists
                  e.Update(p);
               }
               else {
                  // add parameter with given name, entry not found
                  this.Add(p);
               }
            }
         }
      }

      public IEnumerator GetEnumerator() {
         // Enumerates _list lazily without the lock, so adding or clearing during enumeration
         // makes the List enumerator throw.
         return _list.Select(e => e.Parameter).GetEnumerator();
      }

      IEnumerator<IDbDataParameter> IEnumerable<IDbDataParameter>.GetEnumerator() {
         return _list.Select(e => e.Parameter).GetEnumerator();
      }

      // Internal
      internal void NotifyParameterValueChanged(VdbParameter p) {
         // With no command attached, value changes are not passed on.
         var co = _cmd;
         if (co != null) {
            co.NotifyParameterValueChanged();
         }
      }

   }
}
