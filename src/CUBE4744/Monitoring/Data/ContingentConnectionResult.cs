/*
 * Two-column row for a connection: the end point in a 400px column, and the remote address shown
 * with the StorageKey link.
 */
using QUASADEX.Commands.Errors;

namespace CUBE4744.Monitoring.Data
{
	public class ContingentConnectionResult
	{
		[Common.ColumnDescriptor(Width = "400px")]
		public string EndPoint;
		[Common.ColumnDescriptor(Link = "StorageKey", Width = "100px")]
		public string RemoteSAddress;
	}
}
