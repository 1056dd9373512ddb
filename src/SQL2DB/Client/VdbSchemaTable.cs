/*
 * Builds a DataTable that describes the fields of one record set, one row per field, giving its
 * name, ordinal, size, runtime type and nullability for GetSchemaTable callers.
 */
using System;
using System.ComponentModel;
using System.Data;

namespace SQL2DB.Client {

   using SQL2DB.Records;
   using SQL2DB.LogicalSchema;


   /// <summary>
   /// VDB Schema Table.
   /// </summary>
   /// <threadsafety static="true" instance="false" />
   [DesignerCategory("Code")]
   internal class VdbSchemaTable : DataTable {
      RecordSet _recordset = null;

      // ctor:
      public VdbSchemaTable(RecordSet rset) {
         IRecordField fld;
         DataRow drow;
         Type type;

         _recordset = rset;

         Columns.Add("ColumnName", typeof(string));
         Columns.Add("ColumnOrdinal", typeof(Int32));
         Columns.Add("ColumnSize", typeof(Int32));
         Columns.Add("DataType", typeof(Type));
         Columns.Add("AllowDBNull", typeof(bool));

         // Rows follow field positions, so ColumnOrdinal matches the indexes the reader's getters
         // take.
         for (int i = 0; i < rset.FieldCount; i++) {
            fld = rset.Layout.Fields[i];
            drow = NewRow();
            type = fld.DataType.GetRuntimeType();
            drow[0] = fld.Name;  // ColumnName
            drow[1] = i;         // ColumnOrdinal
            drow[2] = -1;        // ColumnSize:  NOTE: for string type, size specfier required.
            drow[3] = type;      // DataType
            // Nullability follows the runtime type alone: reference types such as string allow
            // nulls, and value types such as Int32 do not.
            drow[4] = !type.IsValueType; // AllowDBNull
            Rows.Add(drow);
         }

         // Marks every row Unchanged, so the table reports no pending additions.
         AcceptChanges();
      }
   }
}
