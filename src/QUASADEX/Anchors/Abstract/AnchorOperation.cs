/*
 * Abstract base for anchor operations; it adds nothing to StandardOperation and only passes the
 * execution context and optional journal through to it.
 */
using QUASADEX.Commands.Catalog;
using QUASADEX.Commands.Security;
using QUASADEX.Interfaces;
using QUASADEX.Logging;
using QUASADEX.Operations;
using Cube;
using Security.Interfaces;

namespace QUASADEX.Anchors.Abstract
{
	internal abstract class AnchorOperation : StandardOperation
	{
		#region Constructors

		public AnchorOperation(
			IExecutionContext ec, 
			OperationJournalWriter journal = null) : 
			base(ec, journal) { }

		#endregion
	}
}
