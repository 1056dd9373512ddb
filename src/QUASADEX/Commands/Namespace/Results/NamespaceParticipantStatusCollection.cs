/*
 * Exposes a list of participant statuses as records; the list is not initialized, so GetRecords
 * returns null until Participants is assigned.
 */
using System.Collections.Generic;

using Common;
using QUASADEX.Attributes;
using QUASADEX;
using QUASADEX.RuntimeTypes;
using QUASADEX.Interfaces;

namespace QUASADEX.Commands.Namespace.Results
{
    [HtmlConverter("NamespaceResultToHtmlConverter")]
    public class NamespaceParticipantStatusCollection : RecordSource<NamespaceParticipantStatus>
	{
		public List< NamespaceParticipantStatus> Participants;

		/*****************************************************************************************/
		public override IEnumerable<object> GetRecords() { return Participants; }
	}
}
