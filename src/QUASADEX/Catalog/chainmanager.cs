using System;

using Common;

using QUASADEX.Catalog.Chain;
using QUASADEX.Commands.Namespace;
using QUASADEX.Extensions;
using QUASADEX.Handles;
using QUASADEX.Interfaces;
using QUASADEX.StereoTypes;

namespace QUASADEX.Catalog
{
	/// <summary>
	/// Defines a component for handling chains.
	///
	///	Chains are streamable resources in the network
	///	for chaining multiple blocks together in a series,
	///	with each block's shared block references been
	///	the the IBlockReference.
	/// </summary>
	public class ChainManager : ManagerObject
	{
		public ChainManager(IExecutionTarget target) :
			base(target)
		{

		}
		public override StereoType GetKind()
		{
			return (new ChainManagerStereoType());
		}
		public IChainHandle Open(
			ICubeStorage catalog,
			Anchor anchor,
			IPrincipalHandle actor,
			object kind)
		{
			// Actor and kind are required; an anchor or catalog that is null is not checked here.
			actor = actor ?? throw (new ArgumentNullException());
			kind = kind ?? throw (new ArgumentNullException());

			var chain = default(ChainHandle);
			byte[] filter;

			// The filter bytes come from running the anchor on the target and are passed to the
			// protected chain handle.
			this.Target.ExecuteExtract<byte[]>(out filter, anchor);
			
			// DefaultChainKind is the only supported kind; any other kind throws before a handle
			// is opened.
			if (kind is DefaultChainKind)
			{
				chain = new DefaultProtectedChainHandle(actor, filter);
			}
			else
			{
				throw (new NotSupportedException($"E2422-04: chain kind [{kind}] was not supported."));
			}
			// The chain is opened against the catalog before it is returned, so callers always
			// receive an open handle.
			chain.Open(catalog);

			return (chain);
		}
	}
}
