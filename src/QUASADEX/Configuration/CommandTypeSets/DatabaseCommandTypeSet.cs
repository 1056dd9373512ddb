/*
 * Gathers the database types into one ITypeSet. These are the service specifiers, end-point
 * descriptors, database commands, status results, the SQL and select commands, a storage locator,
 * and the record-set pagination, filtering and column description types. GetTypes is the only
 * member and produces the list lazily.
 */
using System;
using System.Collections.Generic;

using Common;

using QUASADEX.Commands;
using QUASADEX.Commands.Catalog;
using QUASADEX.Commands.Database;
using QUASADEX.Commands.Database.Results;
using QUASADEX.Commands.Deployment;
using QUASADEX.Commands.Identifiers;
using QUASADEX.Commands.Storage;
using QUASADEX.Commands.Storage.Locators;
using QUASADEX.Interfaces;
using QUASADEX.Commands.Database.Parameters;

namespace QUASADEX.Configuration.CommandTypeSets
{
    public class DatabaseCommandTypeSet : ITypeSet
    {
        /// <summary>
        /// Yields twenty-six distinct types in a fixed order on each enumeration. Nothing is stored
        /// between calls, so the sequence is rebuilt every time it is walked. A caller that needs
        /// the list more than once and wants to avoid that work must copy it, for example with
        /// ToList.
        /// </summary>
        public IEnumerable<Type> GetTypes()
        {
            yield return typeof(DatabaseServiceSpecifier);
            yield return typeof(VdbDatabaseServiceSpecifier);
            yield return typeof(MssqlDatabaseServiceSpecifier);
            yield return typeof(NpgsqlDatabaseServiceSpecifier);
            yield return typeof(DatabaseEndPointDescriptor);
            yield return typeof(ConnectionStringEndPointDescriptor);
            yield return typeof(QualifiedDatabaseEndPointDescriptor);
            yield return typeof(DatabaseSpecifier);
            yield return typeof(DatabaseOpenCommand);
            yield return typeof(DatabaseProductInstallCommand);
            yield return typeof(DatabaseListCommand);
            yield return typeof(DatabaseSchemaValidateCommand);
            yield return typeof(DatabaseBindingCreateCommand);
            yield return typeof(DatabaseBackupCommand);
            yield return typeof(DatabaseStatusResult);
            yield return typeof(DatabaseStatusCollection);
            yield return typeof(SqlCommand);
            yield return typeof(SelectCommand);
            yield return typeof(DatabaseStorageLocator);
            yield return typeof(ColumnHeaderDescriptor);
            yield return typeof(RecordSetPaginationParameters);
            yield return typeof(RecordSetFilterArgument);
            yield return typeof(RecordSetFilteringParameters);
            yield return typeof(RecordSetPaginationResult);
            yield return typeof(ColumnDescriptor);
            yield return typeof(RecordSetDescriptor);
        }
    }
}
