/*
 * Holds one principal's record for a content key: the key's identifier and bytes, the content
 * type, and two flags named Present and Set.
 */
using Common;

using QUASADEX;
using QUASADEX.Interfaces;
using QUASADEX.Commands.Workspace;
using QUASADEX.Commands.Catalog;

namespace QUASADEX.Commands.Namespace.Results
{
	public class KeyDistributionStatus
	{
		public object Principal;
		public string KeyID;
		public byte[] ContentKey;
		public string ContentType;
		public bool Present;
		public bool Set;
	}
}
