/*
 * Declares the database command family: a backup command whose grammar takes at most one action
 * keyword or dashed string followed by any number of ON and CATALOG clauses, a binding command
 * that takes an end-point descriptor, and a status record exposed through a RecordSource
 * collection.
 */
using System;
using System.Collections.Generic;

namespace QUASADEX.Commands.Database
{
	using Common;
	using QUASADEX.Commands.Publication;
	using QUASADEX.Commands.Language;
	using System.Data.SqlClient;
	using QUASADEX.Diagnostics;
	using QUASADEX.Language;
	using System.Collections.Generic;
	using QUASADEX.Attributes;

	[HelpGroup("General")]
	public abstract class DatabaseCommand : ICommandBase
	{
	}

	[SyntaxSpecification(@"
        DatabaseSpecifier . Database = $ .
        [
            PUSH . WithAction($) .
        |
            PULL . WithAction($) .
        |
            RESTORE . WithAction($) .
        |
            dashed-string . WithAction($) .
        ]
        {
            ON NamespacePathSpecifier . Destination = $ .
        |
            CATALOG LabelSyntax . CatalogName = $ .
        }
    ")]
	public partial class DatabaseBackupCommand : DatabaseCommand, ICommandWithResult, ICommandBase
	{
		/// <summary>
		/// Stays null when the command names no action, because WithAction creates the list only on
		/// its first call.
		/// </summary>
		public List<object> Actions;
		public object CatalogName;
		public object Database;
		public object Destination;
	}

	public partial class DatabaseBackupCommand : DatabaseCommand, ICommandWithResult, ICommandBase
	{
		/// <summary>
		/// Appends one action and returns this instance so calls can chain; null or repeated
		/// actions are kept as given.
		/// </summary>
		public DatabaseBackupCommand WithAction(object action)
		{
			Actions = Actions ?? new List<object>();
			Actions.Add(action);
			return this;
		}
	}

	[SyntaxSpecification(@"
        DatabaseEndPointDescriptor . Descriptor = $ .
    ")]
	public class DatabaseBindingCreateCommand : DatabaseCommand, ICommandWithResult, ICommandBase
	{
		public object Descriptor;
	}

	public abstract class DatabaseEndPointDescriptor : NetworkEndPointDescriptor
	{
	}

	[SyntaxSpecification]
	public class DatabaseListCommand : DatabaseCommand
	{
	}

	public class DatabaseManagerGetCommand : DatabaseCommand
	{
	}

	public class DatabaseStatusResult
	{
		public Int64 ID;
		public object ImplementationType;
		public ObjectState State;
		public string Server;
		public object DataSource;
		public string CatalogName;
	}

	public class DatabaseStatusCollection : RecordSource<DatabaseStatusResult>
	{
		public DatabaseStatusResult[] Items;
		/// <summary>
		/// Hands back the Items array itself, so it yields null rather than an empty sequence when
		/// Items was never set.
		/// </summary>
		public override IEnumerable<Object> GetRecords()
		{
			return Items;
		}
	}
}
