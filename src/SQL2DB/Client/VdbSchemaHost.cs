using System;
using System.Data;
using Common;
using Common.Data;

namespace SQL2DB.Client {
   using SQL2DB.Diagnostics;


   /// <summary>
   /// An ISqlSchemaHost implementation for SQL2DB.
   /// </summary>
   /// <threadsafety static="true" instance="false" />
   /// <remarks>In separation of concern context, our schema host object represent in essentially the same "system capabilities" context as the VdbLibraryInstaller.
   ///          However, the host indeed operates in the same context as the VdbConnection that it wraps, but architecturally the object that we provide here does not have
   ///          direct dependancy to our Client assembly/namespace, hence in that context it may be acceptable to be considered upstream from a layer of the Client implementation.
   /// </remarks>
   public class VdbSchemaHost : ISqlSchemaHost {

      #region ISqlSchemaObjectHost Members

      /// <summary>
      /// Only tables and procedures are supported; other object types are refused at install time
      /// and reported as installed when checked.
      /// </summary>
      public SqlSchemaObjectType SupportedObjectTypes {
         get { return SqlSchemaObjectType.table | SqlSchemaObjectType.procedure; }
      }

      /// <summary>
      /// Gets the schema host proper name.
      /// </summary>
      /// <returns>The host name string constant.</returns>
      public string ProductName {
         get { return "VDB"; }
      }

      protected string ConnectionString {
         get;
         private set;
      }
      #endregion

      // ctor(s):
      public VdbSchemaHost(string cs) {
         //NOTE: we expect a connection string that points to target database(s).
         this.ConnectionString = cs;
      }

      protected virtual bool Verbose {
         get { return ClassTrace.IsTraceEnabled(typeof(VdbSchemaHostTraceFlag)); }
      }

      protected void Trace(bool condition, string message, params object[] data) {
         if (condition) {
            Log.Create(VdbTraceLevels.VerboseCodeEntry).
               WithHeader("[{0,-30}] {1}", this, message).
               WithData(data).
               Submit();
         }
      }

      // Public:

      /// <summary>
      /// Return an instance of dotnet IDbConnection, a connection object that operates with the physical schema environment designated by the schema host object.
      /// </summary>
      /// <returns>The opened connection object.</returns>
      public IDbConnection GetConnection() {
         VdbConnection vdbc = new VdbConnection(this.ConnectionString);
         vdbc.Open(); // performs db open if required.
         return vdbc;
      }

      /// <summary>
      /// Checks if a specified schema object type is supported by the host and DB provider.
      /// </summary>
      /// <param name="sotype">The object type to support.</param>
      /// <returns>True if the specified schema object is supported by the host.</returns>
      public bool IsSchemaObjectTypeSupported(SqlSchemaObjectType sotype) {
         // True only when every flag in sotype is supported, so a combined TABLE|PROCEDURE value
         // also passes.
         return (sotype & this.SupportedObjectTypes) == sotype;
      }

      /// <summary>
      /// Return true if a specified object exists in the implementation.
      /// </summary>
      /// <param name="sotype">Object type for the SQL schema object.</param>
      /// <param name="name">A name string indicating an existing name for the object.</param>
      /// <returns>A boolean value indicating if the object exists. If an object does not exist, it may be created by the the schema installer.</returns>
      public bool IsSchemaObjectInstalled(SqlSchemaObjectType sotype, string name) {
         // Opens a new connection per call; existence means the system catalog query returned at
         // least one row.
         bool exists;
         using (var conn = this.GetConnection())
         using(var cmd = conn.CreateCommand()) {
            cmd.AddParameter("@Name", name);

            if (sotype == SqlSchemaObjectType.table) {
               cmd.CommandText = "SELECT TableID FROM [SYSTEM_TABLES] WHERE TableName = @Name";
               using (var rd = cmd.ExecuteReader()) {
                  exists = rd.Read();
               }
            }
            else if (sotype == SqlSchemaObjectType.procedure) {
               cmd.CommandText = "SELECT ProcedureID FROM [SYSTEM_PROCEDURES] WHERE ProcedureName = @Name";
               using (var rd = cmd.ExecuteReader()) {
                  exists = rd.Read();
               }
            }
            else {
               Log.Warning("[{0}] object {1} unsupported type {2} ignored.", this, name, sotype);
               // Unsupported types report as existing so an installer does not try to create them.
               exists = true;
            }
         }

         return exists;
      }

      /// <summary>
      /// Installs a SQL schema object to the implementation environment.
      /// </summary>
      /// <param name="sotype">Object type for the SQL schema object.</param>
      /// <param name="name">A name string indicating the name of the object.</param>
      /// <param name="sql">The SQL string containing the object definition.</param>
      /// <exception cref="System.NotSupportedException">If an unsupported object type is specified.</exception>
      public void InstallSchemaObject(SqlSchemaObjectType sotype, string name, string sql, bool update) {
         // Only procedures can be updated, using ALTER; any other type with update set throws
         // before a connection is opened.
         string verb;
         if (update) {
            if (sotype == SqlSchemaObjectType.procedure) {
               verb = "ALTER";
            }
            else {
               throw new NotSupportedException("[VDB] object " + sotype.ToString() + " update not supported.");
            }
         }
         else {
            verb = "CREATE";
         }

         // Builds the statement head, e.g. "CREATE TABLE" plus the quoted name, then puts it
         // before the supplied definition body.
         verb = verb + " " + sotype.ToString().ToUpper() + " " + name.SQLIDQuote();
         sql = verb + " " + sql;

         using (IDbConnection conn = this.GetConnection())
         using (IDbCommand cmd = conn.CreateCommand()) {
            Trace(this.Verbose, "M4405-05: VDB schema install " + verb.Quote() + ":", sql);

            VdbCommand vdb = cmd as VdbCommand;
            if (vdb != null) {
               // The source file name is only set when the command is a VdbCommand.
               vdb.SourceFileURI = name + ".sql";
            }

            cmd.CommandText = sql;
            cmd.ExecuteNonQuery();

            Trace(this.Verbose, "M3144-12: VDB schema object " + sotype.ToString() + " " + name + " installed:", sql);
         }
      }

      public void InstallUpgradeScript(string sql) {
         using (IDbConnection conn = this.GetConnection())
         using (IDbCommand cmd = conn.CreateCommand()) {
            Trace(this.Verbose, "M5135-02: VDB schema install upgrade script:", sql);
            cmd.CommandText = sql;
            cmd.ExecuteNonQuery();
         }
      }

   }
}
