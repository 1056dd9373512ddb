using System.Collections.Generic;
using System.Linq;
using QUASADEX.Interfaces;
using Common;

namespace QUASADEX.Commands.Routing.Results
	{
	/// <summary>
	/// Represents the result of the session status command.
	/// </summary>
	public class RouterSessionInfoCollection : RecordSource<RouterSessionInfo>
		{
		/// <summary>
		/// Accesses the list of result value items.
		/// </summary>
		public List<RouterSessionInfo> Sessions;

		/// <summary>
		/// Gets the list of records from the source.
		/// </summary>
		/// <returns>Returns the list of objects.</returns>
		public override IEnumerable<object> GetRecords() => Sessions;

		/// <summary>
		/// Initializes an instance of the class.
		/// </summary>
		public RouterSessionInfoCollection()
			{
			// Guarantees GetRecords never returns null for a default-constructed collection.
			Sessions = new List<RouterSessionInfo>();
			}

		/// <summary>
		/// Initializes an instance of the class.
		/// </summary>
		/// <param name="infos">An list of RouterSessionInfo records.</param>
		public RouterSessionInfoCollection(IEnumerable<RouterSessionInfo> infos)
			{
			// Takes a snapshot of infos; a null argument throws.
			Sessions = infos.ToList();
			}
		}
	}
