/*
 * Stores and fetches byte values for a service credential container, keyed by the container's
 * access token and service name plus a caller key, through two stored procedures. Each call opens
 * a fresh command context from either the GetConnection delegate or the Database handle; at least
 * one of them must be set before the first call. Both calls stamp the request with a value from
 * UniqueTimeSource. The parameters are traced as debug log entries only while the SQL trace flag
 * is enabled.
 */
using System;
using System.Data;
using System.IO;
using QUASADEX.Interfaces;
using Common;
using Common.Data;

using Communication.Server.DIGID.Diagnostics;
using Communication.Server.DIGID.Commands;

namespace Communication.Server.DIGID
{
    public class P4653ServiceCredentialStore : Abstract.IServiceCredentialStore
    {
        public Func<IDbConnection> GetConnection { get; set; } = null;
        public IDatabaseHandle Database { get; set; } = null;
        /// <summary>
        /// Evaluated on every trace call, so turning the flag on or off at run time takes effect on
        /// the next procedure.
        /// </summary>
        private bool ShowSQL => ClassTrace.IsTraceEnabled(typeof(ServiceCredentialSQLTraceFlag));
        
        /// <summary>
        /// Logs the procedure name and the bound parameters at debug severity; the optional suffix
        /// is appended after a single space.
        /// </summary>
        private void TraceSQL(DbCommandContext db, string suffix = null)
        {
            if (ShowSQL)
            {
                Log.Create(LogSeverity.Debug)
                    .WithHeader($"M4680-12: SQL procedure [{db.Command.CommandText}]{(null == suffix ? null : " " + suffix)}:")
                    .WithData(db.ToDebugString())
                .Submit();
            }
        }
        
        /// <summary>
        /// The GetConnection delegate is tried before Database, so a store with both set always
        /// uses the delegate; with neither set, every Read and Write fails with E4655-07 before any
        /// SQL runs.
        /// </summary>
        private DbCommandContext OpenDatabase()
        {
            if (null != GetConnection)
            {
                return new DbCommandContext(GetConnection.Invoke(), true);
            }
            else if (null != Database)
            {
                return new DbCommandContext(Database.GetConnection(), true);
            }
            else
                throw new ArgumentException("E4655-07: SCM store had no database connection.");
        }

        ////////////////////////////////////////////////////////////////////////////////////////////

        public byte[] Read (ServiceCredentialContainer container, string key)
        {
            var value = default(byte[]);
            // Taken before the connection opens and passed to the procedure as the request
            // timestamp.
            var ts = UniqueTimeSource.GetUniqueTime();

            using (var db = OpenDatabase())
            {
                db.PrepareProcedure("DIGID_P_ServiceCredentialRead");
                db.AddParameter("AccessToken", container.AccessToken);
                db.AddDateTimeParameter("Timestamp", ts);
                db.AddParameter("ServiceName", container.ServiceName);
                db.AddParameter("Key", key);

                TraceSQL(db);

                using (var dr = db.Command.ExecuteReader())
                {
                    // An empty result set means no stored value for this token, service and key,
                    // and it is reported as FileNotFoundException rather than as a null return.
                    if (!dr.Read())
                        throw new FileNotFoundException("E4654-02: item was not found.");

                    // Only the first column of the first row is used; any further rows are
                    // ignored.
                    value = dr.ReadBinary(0);
                }

            }

            return value;
        }

        ////////////////////////////////////////////////////////////////////////////////////////////

        public void Write (ServiceCredentialContainer container, string key, byte[] value)
        {
            // Sent as the Timestamp parameter alongside the value, in the same way as in Read.
            var ts = UniqueTimeSource.GetUniqueTime();

            using (var db = OpenDatabase())
            {
                db.PrepareProcedure("DIGID_P_ServiceCredentialWrite");
                db.AddParameter("AccessToken", container.AccessToken);
                db.AddDateTimeParameter("Timestamp", ts);
                db.AddParameter("ServiceName", container.ServiceName);
                db.AddParameter("Key", key);
                db.AddParameter("Value", value);
                TraceSQL(db);
                // Nothing is read back, so the outcome of the write is whatever the procedure does
                // with these five parameters.
                db.Command.ExecuteNonQuery();
            }
        }

    }
}
