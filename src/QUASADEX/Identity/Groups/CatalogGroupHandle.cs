/*
 * A catalog-backed group handle configured from the CatalopelmeTorarameters field bag. The
 * constructor throws ArgumentNullException when the owner, catalog or anchor is null, and fills in
 * an empty access-control specifier and an empty element array when those are absent. Publication
 * elements are held in one array that is replaced, not edited, under the inherited Lock.
 * AddPublicationElement and the Elements getter both take that lock.
 */
using System;

using Common;
using QUASADEX.Commands.Namespace;
using QUASADEX.Commands.Security;
using QUASADEX.Interfaces;
using QUASADEX.StereoTypes.Security;

using QUASADEX.Identity.Implementation.CatalogGroup;

namespace QUASADEX.Identity.Groups
{
	internal class CatalogGroupHandle : CatalogGroup0Z, IGroupHandleMembers, IObjectWithManifest, ICatalogGroupHandle
	{
		public sealed override AccessControlSpecifier InitialAccessControl { get; }

		public sealed override Anchor Anchor { get; }

		public sealed override IPrincipalHandle Owner { get; }

		public sealed override ICubeStorage Catalog { get; }

		public sealed override string Label { get; }

		public IReadOnlyPublicationRecord Manifest { get { return Current; } }

		protected override Boolean CreateIf { get; }

        /// <summary>
        /// Reading under the same Lock as AddPublicationElement returns either the array before an
        /// append or the array after it.
        /// </summary>
        protected override Object[] Elements { get { lock (Lock) return _elements; } }

		public Boolean IsModified { get { return GetIsModified(); } }

		private Object[] _elements;

		public CatalogGroupHandle(IExecutionTarget et, CatalopelmeTorarameters parameters) : base(et)
		{
			Owner = parameters.Owner ?? throw new ArgumentNullException();
			Catalog = parameters.Catalog ?? throw new ArgumentNullException();
			Anchor = parameters.Anchor ?? throw new ArgumentNullException();
			// A missing ACL becomes a new, empty specifier rather than null, so later code can
			// enumerate its entries.
			InitialAccessControl = parameters.ACL ?? new AccessControlSpecifier();
			_elements = parameters.Elements ?? new Object[0];
			CreateIf = parameters.CreateIf;
			Label = parameters.Label;
		}

		/// <summary>
		/// The element is published with the manifest from the next commit on.
		/// </summary>
		public void AddPublicationElement(object element)
		{
			// A new array one element longer is built. Any array handed out earlier through
			// Elements stays as it was.
			lock (Lock) _elements = _elements.Concat(new[] { element }).ToArray();
		}

		public override StereoType GetKind() { return new CatalogGroupStereoType(); }
	}

	/// <summary>
	/// A plain bag of fields with no checks of its own. The handle constructor decides which fields
	/// are required and which get defaults.
	/// </summary>
	internal class CatalopelmeTorarameters
	{
		public IPrincipalHandle Owner;
		public ICubeStorage Catalog;
		public Anchor Anchor;
		public String Label;
		public bool CreateIf;
		public Object[] Elements;
		public AccessControlSpecifier ACL;
	}
}
