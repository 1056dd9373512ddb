using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices.WindowsRuntime;
using QUASADEX.Interfaces;
using Common;

namespace QUASADEX.Commands.Server.Results
	{
	/// <summary>
	/// Represents the result of the server 'status' command.
	/// </summary>
	public class ServerStatusResultCollection : RecordSource<ServerStatusResult>
		{
		/// <summary>
		/// Accesses the list of result value items.
		/// </summary>
		public ServerStatusResult[] Results;

		/// <summary>
		/// Gets the list of records from the source.
		/// </summary>
		/// <returns>Returns the list of objects.</returns>
		public override IEnumerable<object> GetRecords() => Results;
		}
	}
