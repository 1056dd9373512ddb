/*
 * Holds a named input value for a command and keeps itself consistent with the one collection it
 * may belong to. Once a collection adopts it through SetParent, its name is frozen. Each value
 * change is then reported to that collection, which forwards it to its command.
 */
using System;
using System.Data;

namespace SQL2DB.Client {
   using SQL2DB.PhysicalSchema;
   using SQL2DB.Diagnostics;


   /// <summary>
   /// Client Interface Parameter, IDbDataParameter implementation for dotnet "sql schema?" compliance.
   /// </summary>
   /// <threadsafety static="true" instance="false" />
    internal class VdbParameter : IDbDataParameter {
      private VdbParameterCollection _parent = null;
      private string _name = null;
      private object _value = null;

      #region IDbParameter
      public byte Precision {
         get;
         set;
      }

      public byte Scale {
         get;
         set;
      }

      public int Size {
         get;
         set;
      }

      public DbType DbType {
         get;
         set;
      }

      public ParameterDirection Direction {
         // Parameters are input-only: the direction reads as Input, and setting it throws.
         get {
            return ParameterDirection.Input;
         }
         set {
            throw new NotImplementedException();
         }
      }

      public bool IsNullable {
         // Always true, so a null value is accepted as it stands.
         get { return true; }
      }

      public string ParameterName {
         get { return _name; }
         set {
            this.SetParameterName(value);
         }
      }

      public string SourceColumn {
         get;
         set;
      }

      public DataRowVersion SourceVersion {
         get {
            throw new NotImplementedException();
         }
         set {
            throw new NotImplementedException();
         }
      }

      public object Value {
         get { return _value; }
         set {
            this.SetValue(value);
         }
      }
      #endregion

      public VdbParameter() {

      }

      public VdbParameter(string name) {
         // Goes through SetParameterName, which accepts the name here because a new parameter has
         // no parent yet.
         this.ParameterName = name;
      }

      internal void SetParent(VdbParameterCollection parent) {
         // A parameter can belong to at most one collection. Adding it a second time, even to the
         // same collection, fails here.
         if (_parent != null) {
            throw new VdbParameterException(DB_STATUS.E_PARAMETER_ALREADY, "E4405-10: parameter is already in a collection.");
         }
         _parent = parent; 
      }

      // helpers:
      private void SetParameterName(string value) {
         // The collection keys its dictionary by the name the parameter had when it was added. A
         // later rename would leave that key out of step, so renaming is refused once a parent is
         // set.
         if (_parent == null) {
            _name = value;
         }
         else {
            throw new VdbParameterException(DB_STATUS.E_PARAMETER_ALREADY, "cannot change the name of a parameter that is already in a collection.");
         }
      }

      private void SetValue(object value) {
         // The value is stored before the notification, so anything reading the parameter during
         // the notification sees the new value.
         _value = value;
         if (_parent != null) {
            _parent.NotifyParameterValueChanged(this);
         }
      }
   }

}
