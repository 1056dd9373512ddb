using System;
using System.Data;
using Common.Data;
using DRATAVEL.Network;
using BRIVOTEC.Consensus.Database.Abstract;
using DRATAVEL.Security;
using DRATAVEL.SQL;
using DRATAVEL;

namespace BRIVOTEC.Consensus.Database
{
    /// <summary>
    /// Provides static methods to create a database accessor.
    /// </summary>
    public class BRIVOTECDatabaseFactory
    {
        #region =  operation =
        /// <summary>
        /// Connections come from a DRATAVELDatabaseFactory built on the connection string, with no
        /// notification sink.
        /// </summary>
        public static IBRIVOTECDA CreateDatabase(string connectionstring, IAuthorizationTicket ticket)
        {
            Func<IDbConnection> fn;
            IDbConnectionFactory db_factory = new DRATAVELDatabaseFactory(connectionstring);
            fn = db_factory.GetConnection;
            return new BRIVOTECDatabaseAccessor(fn, ticket);
        }

        /// <summary>
        /// The caller supplies the connection factory directly, and notifysink may be null.
        /// </summary>
        public static IBRIVOTECDA CreateDatabase(Func<IDbConnection> dbfac, IAuthorizationTicket ticket, INotificationManager notifysink)
        {
            return new BRIVOTECDatabaseAccessor(dbfac, ticket, notifysink);
        }
        #endregion

    } // end of class BRIVOTECDatabaseFactory
} // end of namespace BRIVOTEC.Consensus.Database
