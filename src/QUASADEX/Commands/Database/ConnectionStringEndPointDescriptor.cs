/*
 * Describes a database end point by its raw connection string, which the grammar reads from a
 * quoted string through MakeString.
 */
namespace QUASADEX.Commands.Database
{
	using System.Data.SqlClient;
	using QUASADEX;
	using QUASADEX.Commands.Language;
	using QUASADEX.Diagnostics;
	using Common;
	using System.Data.Common;

	[SyntaxSpecification(@"
        quoted-string . ConnectionString = MakeString($) .
    ")]
	public class ConnectionStringEndPointDescriptor : DatabaseEndPointDescriptor
	{
		public string ConnectionString;
	}
}
