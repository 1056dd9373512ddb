/*
 * Resolves a catalog storage and its provider lazily from a source object that callers set or that
 * defaults to a standard locator. Reading Catalog runs ValidateCurrentCatalog, which fixes the
 * source through ValidateSource and converts it in ValidateCatalog. Reading Provider first forces
 * Catalog and then asks the catalog for an IProvider. SetSource swaps in fresh lazy holders so the
 * next read resolves against the new source.
 */
namespace QUASADEX.Catalog.Operations
{
	using System;
	using QUASADEX.Commands.Catalog;
	using QUASADEX.Commands.Publication;
	using QUASADEX.Commands.Security;
	using QUASADEX.Commands.Storage;
	using QUASADEX.Exceptions;
	using QUASADEX.Extensions;
	using QUASADEX.Interfaces;
	using QUASADEX.Operations;
	using Common;
	using Cube;
	using Cube.Interface;
	using Cube.Interface.Security;
	using Security;

	/// <summary>
	/// Represents the general catalog operation.
	/// </summary>

	public abstract class CatalogOperation : StandardOperation
	{
		/// <summary>
		/// Yields null until Catalog has been read once, so reading it never starts catalog
		/// resolution or raises its errors.
		/// </summary>
		public string SourceURI => _catalog.IsValueCreated ? _catalog.Value.URI : null;

		protected ICubeStorage Catalog => _catalog.Value;
		protected IProvider Provider => _provider.Value;
		protected object Source => _source;
		protected virtual bool UseDefaultCatalog => true;
		protected virtual bool UseSuperiorCatalogAsDefault => false;

		public CatalogOperation(IExecutionContext ec, QUASADEX.Operations.OperationJournalWriter journal = null): base(ec, journal)
		{
			ResetCatalog();
		}

		protected object ValidateSource()
		{
			// The default source is stored back into _source, so Source and later calls see the
			// same object; a null default raises the InvalidOperationException.
			return _source = _source ?? GetDefaultSource() ?? throw new InvalidOperationException(
				"E2154-08: search operation [" + this + "] found no current catalog."
			);
		}

		protected ICubeStorage ValidateCurrentCatalog()
		{
			var original = ValidateSource();
			var catalog  = ValidateCatalog(original);

			return catalog;
		}

		protected virtual ICubeStorage ValidateCatalog(object originalargument)
		{
			// A conceptual locator is mapped to its domain storage; if that storage is missing,
			// the result is a warning and a null catalog rather than an exception.
			object s = originalargument ?? GetDefaultSource();

			if (s is ConceptualBoundStorageLocator)
			{
				var d = Target.GetDomainInfo(s, null);

				if (d.Storage == null)
				{
					Warning(
						"W2161-08: default catalog [" + s + "] is not available."
					);

					s = null;
				}
				else
				{
					s = d.Storage;
				}
			}

			var c = (s == null) ? null : StorageConverter.ConvertToCubeStorage(EC, s, Actor);

			if (c == null && ShowWarnings)
			{
				Common.Log.Warning("W2861-08: catalog [{0}] was not validated in [{1}].", originalargument, Target);
			}

			return c;
		}

		protected IProvider ValidateProvider()
		{
			// Reading Catalog here forces catalog resolution first, so a null catalog and a
			// catalog without a provider both end in CatalogUnavailableException.
			var p = Catalog?.GetService<IProvider>();

			if (p == null)
			{
				throw new CatalogUnavailableException(
					"E2176-10: catalog [" + Source + "] unavailable."
				);
			}

			return p;
		}
		
		public void SetSource(object argument)
		{
			// Compares by reference, so passing the same object keeps the cached catalog; passing
			// null resets it and the next read falls back to GetDefaultSource.
			if (_source != argument)
			{
				ResetCatalog();
				_source = argument;
			}
		}

		protected AttachmentSignature CalculateSignature(SignatureType fixedAttachment, AttachmentParameters apar, byte[] anchor)
		{
			if (Actor != null)
			{
				return Actor.GetService<IAttachmentSigner>().CalculateSignature(SignatureType.FixedAttachment, apar, anchor);
			}
			else
			{
				// Without an actor no signer is asked and the caller receives null.
				Log.Forward("M2139-18: attachment has no signature."); return null;
			}
		}

		protected virtual object GetDefaultSource()
		{
			if (UseDefaultCatalog)
			{
				return UseSuperiorCatalogAsDefault ? 
					new SuperiorStorageLocator() : new DefaultStorageLocator() as object;
			}
			else throw new ArgumentException(
				"E2228-02: catalog search [" + this + "] requires a catalog."
			);
		}
		private void ResetCatalog()
		{
			// A Lazy built from a factory caches an exception thrown by that factory, so a failed
			// resolution keeps failing until SetSource replaces these holders.
			_catalog = new Lazy<ICubeStorage>(ValidateCurrentCatalog);
			_provider = new Lazy<IProvider>(ValidateProvider);
		}

		private object _source;
		private Lazy<ICubeStorage> _catalog;
		private Lazy<IProvider> _provider;
	}
}
