namespace QUASADEX.Commands.Database
{
	using System.Data.SqlClient;
	using QUASADEX;
	using QUASADEX.Commands.Language;
	using QUASADEX.Commands.Schema;
	using QUASADEX.Diagnostics;
	using QUASADEX.Symbols;
	using QUASADEX.Common;
	using QUASADEX.Common.Collections.GraphCollection;
	using QUASADEX.Common.Modules.DataManagementStore;
	using Common;
	using QUASADEX.Commands.Communication;
	using System.Data.Common;
	using QUASADEX.Expressions;

	/// <summary>
	/// The connection string must be quoted, and it is kept as the literal text.
	/// </summary>
	[SyntaxSpecification(@"
        quoted-string . ConnectionString = MakeString($) .
    ")]
	public class ConnectionStringEndPointDescriptor : DatabaseEndPointDescriptor
	{
		public string ConnectionString;
	}
}
