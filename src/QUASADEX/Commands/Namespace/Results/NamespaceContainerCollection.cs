/*
 * Lists namespace container results under a URI and returns them as records; Items starts empty,
 * so an unfilled collection yields an empty sequence rather than null.
 */
using System.Collections.Generic;

using Common;

using QUASADEX;
using QUASADEX.Interfaces;

namespace QUASADEX.Commands.Namespace.Results
{
	public class NamespaceContainerCollection : RecordSource<NamespaceContainerResult>
	{
		public string URI;
		public List< NamespaceContainerResult> Items = new List<NamespaceContainerResult>();

		/*****************************************************************************************/
		public override IEnumerable<object> GetRecords() { return Items; }
	}
}
