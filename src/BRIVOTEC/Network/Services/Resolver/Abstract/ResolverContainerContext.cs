using System;
using System.Collections.Generic;
using System.Linq;
using Common;

namespace BRIVOTEC.Network.Services.Resolver.Abstract
{
	/// <summary>
	/// A convenience class that provides a simple container functionality for <see cref="ResolverContext"/>.
	/// </summary>
	internal abstract class ResolverContainerContext : ResolverContext
	{
		/// <summary>
		/// Gets the container list of this container context.
		/// </summary>
		public List<ResolverContext> Items
		{
			get;
		}

		/// <param name="parent"></param>
		protected ResolverContainerContext(ResolverContext parent) : base(parent)
		{
			Items = new List<ResolverContext>();
		}

		/// <param name="other"></param>
		public virtual void AddChildContext(ResolverContext other)
		{
			// add context to immediate parent
			Items.Add(other);

			// check if we are completed (now)
			CheckCompleted();
		}

		protected override bool CheckCompleted()
		{
			// A container completes only after itself and every child have completed.
			return base.CheckCompleted() && Items.All(e => e.IsCompleted);
		}

		/// <summary>
		/// Called after the context object has been completed for the first time and before events are dispatched.
		/// </summary>
		protected override void OnContextCompleted()
		{
			// Runs only once complete, so every child's Error is final when combined.
			base.OnContextCompleted();

			// combine errors of all child completions
			Error = Items.Select(e => e.Error).OfType<Exception>().CombineToOne();
		}
	}
}
