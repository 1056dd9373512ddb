/*
 * Base for operations that need a subject principal, a cube storage catalog and a list of intents,
 * all taken from the P parameter object that subclasses fill in. Each of the three is resolved on
 * first read and then cached. The subject comes through the execution context, the intents come
 * from P.Status or DefaultIntents, and the catalog comes from a Lazy conversion. Because of that
 * caching, SetCatalog and changes to P must happen before the matching property is first read.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using Security;

using QUASADEX.Extensions;
using QUASADEX.Interfaces;
using QUASADEX.Operations;

namespace QUASADEX.Security.Abstract
{
	abstract class AuthorityFreshnessOperation : StandardOperation
	{
		private ISecurityPrincipal _subject;
		/// <summary>
		/// The Lazy runs the catalog conversion at most once, on first read of Catalog, and its
		/// IsValueCreated flag is what SetCatalog checks.
		/// </summary>
		private readonly Lazy<ICubeStorage> _catalog;
		private Object[] _intents;

		protected ICubeStorage Catalog => _catalog.Value;
		protected virtual IEnumerable<Object> DefaultIntents => new Object[0];
		protected IEnumerable<Object> Intents => ValidateIntents();
		protected ISecurityPrincipal Subject => ValidateSubject();

		protected readonly Parameters P = new Parameters();

		public AuthorityFreshnessOperation (IExecutionContext ec, OperationJournalWriter journal = null) : base (ec, journal)
		{
			_catalog = new Lazy<ICubeStorage> (ValidateCatalog);
		}

		/// <summary>
		/// Set the catalog; not allowed once the catalog was evaluated.
		/// </summary>
		/// <param name="catalog"></param>
		protected void SetCatalog (Object catalog)
		{
			// Once the Lazy holds a value, a new P.Catalog would never be seen, so the change is
			// refused instead.
			if (_catalog.IsValueCreated) { throw (new InvalidOperationException ($"E4085-10: catalog was already evaluated.")); }
			P.Catalog = catalog;
		}

		/// <summary>
		/// Return the validated subject.
		/// </summary>
		/// <returns></returns>
		protected ISecurityPrincipal ValidateSubject() => _subject ?? (_subject = EC.GetPrincipal (P.Subject, false));

		/// <summary>
		/// Return the validated intent.
		/// </summary>
		/// <returns></returns>
		protected IEnumerable<Object> ValidateIntents()
		{
			// The intents are resolved once; later additions to P.Status are ignored after the
			// first read.
			if (_intents == null)
			{
				IEnumerable<Object> r = P.Status;
				// DefaultIntents is empty in this base, so a subclass that does not override it
				// must fill P.Status, or the next line throws E2390-05.
				if (r.Any() == false) { r = DefaultIntents; }
				if (r.Any() == false) { throw (new ArgumentException ($"E2390-05: operation [{this}] requires an intent specification.")); }
				_intents = r.ToArray();
			}
			return _intents;
		}

		/// <summary>
		/// Return the validated catalog.
		/// </summary>
		/// <returns></returns>
		protected ICubeStorage ValidateCatalog()
		{
			// A null P.Catalog falls back to the default storage locator before conversion.
			var cat = P.Catalog ?? new Commands.Storage.DefaultStorageLocator();
			return StorageConverter.ConvertToCubeStorage (EC, cat, ActorRequired);
		}

		/// <summary>
		/// Implementation parameters.
		/// </summary>
		protected class Parameters
		{
			public Object Subject;
			public Object Catalog;
			public readonly List<Object> Status = new List<Object>();
		}
	}
}
