/*
 * Holds one stream's retention details: its key, transfer size, a field named QR, an array of
 * policy keys, and retained and in-namespace flags.
 */
using System;

using QUASADEX.Attributes;
using Common;
using QUASADEX;
using QUASADEX.RuntimeTypes;
using QUASADEX.Interfaces;

namespace QUASADEX.Commands.Namespace.Results
{
	public class NamespaceStreamRetentionStatus
	{
		/*****************************************************************************************/
		public BinaryIdentifier Key;
		public Int64 TransferSize;
		public int QR;
		
		public byte[][] PolicyKeys;

		public bool IsRetained;
		public bool IsInNamespace;
	}
}
