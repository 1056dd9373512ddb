/*
 * Reports a transfer state with the number of active items and their total bytes.
 */
using System;

using Common;
using QUASADEX;
using QUASADEX.RuntimeTypes;
using QUASADEX.Interfaces;

namespace QUASADEX.Commands.Namespace.Results
{
	public class NamespaceTransferStatus
	{
		/*****************************************************************************************/
		public ObjectState TransferState;
		public int ActiveItems;
		public Int64 ActiveBytes;
    }
}
