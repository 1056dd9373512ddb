using QUASADEX.Commands.Namespace;
using QUASADEX.Commands.Namespace.Anchors;
using QUASADEX.Interfaces;

namespace QUASADEX.Catalog
{
	/// <summary>
	/// Defines a component for decorating virtual anchors
	/// with defaults.  The primary use case is validation
	/// of target anchors influencing query parameters.
	/// </summary>
	public class AnchorPersonalizedDecorator
	{
		public readonly IPrincipalHandle Identity;
		public readonly IStorageHandle Catalog;

		/// <summary>
		/// An instance of the AnchorPersonalizedDecorator
		/// class.
		/// </summary>
		/// <param name="identity">An IPrincipalHandle that holds an identity.</param>
		/// <param name="catalog">An IStorageHandle that holds a catalog.</param>
		public AnchorPersonalizedDecorator(
			IPrincipalHandle identity,
			IStorageHandle catalog)
		{
			this.Identity = identity;
			this.Catalog = catalog;
		}
		/// <summary>
		/// Decorates the given anchor with defaults from
		/// this AnchorPersonalizedDecorator instance.
		/// </summary>
		/// <param name="anchor">An Anchor.</param>
		public Anchor Decorate(Anchor anchor)
		{
			// Only workspace and dynamic anchors are rebuilt; any other anchor type is returned
			// unchanged.
			if (anchor is WorkspaceAnchor)
			{
				anchor = this.DecorateWorkspaceAnchor(anchor as WorkspaceAnchor);
			}
			else if (anchor is DynamicAnchor)
			{
				anchor = this.DecorateDynamicAnchor(anchor as DynamicAnchor);
			}

			return (anchor);
		}

		/// <summary>
		/// Builds a new anchor instead of changing the caller's, and fills in identity and catalog
		/// only where the anchor leaves them null.
		/// </summary>
		private Anchor DecorateDynamicAnchor(DynamicAnchor anchor)
		{
			var result = new DynamicAnchor();
			result.Identity = (anchor.Identity ?? this.Identity);
			// The base anchor is decorated recursively, so a nested chain of dynamic anchors
			// receives defaults at every level.
			result.BaseAnchor = (this.Decorate(anchor.BaseAnchor));
			result.Catalog = (anchor.Catalog ?? this.Catalog);
			result.Factory = anchor.Factory;
			
			return (result);
		}

		/// <summary>
		/// Only the identity gets a default; the workspace name is copied as it stands.
		/// </summary>
		private Anchor DecorateWorkspaceAnchor(WorkspaceAnchor anchor)
		{
			var result = new WorkspaceAnchor();
			result.Identity = (anchor.Identity ?? this.Identity);
			result.WorkspaceName = (anchor.WorkspaceName);

			return (result);
		}
	}
}
