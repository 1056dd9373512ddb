/*
 * Tracks link references between imported documents and resolves them. Each URI is reduced to a
 * lowercase path without query or fragment, and that path keys a Bucket holding the objects that
 * reference it and the targets that satisfy it. Primary publications register a target path built
 * from their publication and document identifiers, and every added publication is also grouped by
 * document identifier. ResolveReferences looks up each bucket that still lacks a target among the
 * provider's attachments, then runs every registered link validator once while reporting progress.
 */
namespace QUASADEX.Catalog.Import.Implementation
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using Common;
	using Cube.Interface;
	using QUASADEX.Catalog.Import.Data;
	using QUASADEX.Commands.Catalog;
	using QUASADEX.Interfaces;

	/**
	 * ImportDocument has URI references to process, add to tree-query reference-map, and
	 * submit.
	 */
	internal abstract class CatalogImportAgent060References : CatalogImportAgent050Encoding
	{
		/**
		 * Link Reference graph
		 */
		private readonly Dictionary<string, Bucket> _tree;

		/**
		 * Collect Validators
		 */
		private readonly HashSet<ICatalogImportLinkValidation> _validators;

		/**
		 * Collect References
		 */
		private readonly Dictionary<string, HashSet<ICatalogImportPublication>> _map;

		/**
		 * Web-link references found
		 */
		private readonly HashSet<string> _unresolvedlinks = new HashSet<string>();

		/**
		 * Logically unique identifiers of documents for report
		 */
		private readonly HashSet<string> _documentswithunresolvedlinks = new HashSet<string>();

		/**
		 * Progress reporter for reference checks
		 */
		private IProgressReporter ReferenceProgress { get { return _referenceprogress.Value; } }
		/// <summary>
		/// Lazy, so the reporter is created only on first use in ResolveReferences.
		/// </summary>
		private readonly Lazy<IProgressReporter> _referenceprogress;

		/**
		 * C-tor
		 */
		protected CatalogImportAgent060References()
		{
			_tree = new Dictionary<string, Bucket>();
			_validators = new HashSet<ICatalogImportLinkValidation>();
			_map = new Dictionary<string, HashSet<ICatalogImportPublication>>();
			_referenceprogress = new Lazy<IProgressReporter>(CreateReferenceProgress);
		}

		/**
		 * Create progress reporter for reference checks
		 */
		private IProgressReporter CreateReferenceProgress()
		{
			// The key carries this agent's hash code in hex, so separate agents get separate keys.
			return ObjectFactory.CreateInstance<IProgressReporterFactory>().CreateProgressReporter(Target, this, "quasadex:catalog-import:2406-10:" + GetHashCode().ToString("X"), "M2406-10: checking references");
		}

		/**
		 * Report missing links
		 */
		public override void ReportMissingLinks(string docid, IEnumerable<string> uris = null)
		{
			// Each document is traced and counted only once; later calls for the same docid are
			// ignored, even when they carry other URIs.
			if(_documentswithunresolvedlinks.Add(docid))
			{
				// With null uris the count prints empty and no list is attached.
				TraceUnresolvedLinks("M2277-09: catalog import document " + docid.Quote() + " found " + (uris?.Count()) + " missing link(s).", uris?.ToSeparatorList("\n"));
				ReportCounterIncrement(ImportCounter.DocumentWithUnresolvedLinks);
			}
		}

		/// <summary>
		/// Returns whether a target is known at the time of the call; a false result may later turn
		/// true when a target is added or found in the catalog.
		/// </summary>
		public sealed override bool QueueLinkReference(object sender, string uri)
		{
			string path = ExtractURIPath(uri);
			Bucket bucket = GetBucket(path);
			bucket.AddReference(sender);
			if(sender is ICatalogImportLinkValidation v)
				lock(_validators)
					_validators.Add(v);
			return bucket.HasTarget;
		}

		public override bool IsLinkReferencePresent(object sender, string uri)
		{
			Bucket bucket;
			string path = ExtractURIPath(uri);
			// Unlike QueueLinkReference, this only looks a path up and never creates a bucket.
			lock(_tree)
				_tree.TryGetValue(path, out bucket);
			return bucket?.HasTarget ?? false;
		}

		public override IEnumerable<ICatalogImportPublication> QueryDocumentContentElements(string docid)
		{
			if(_map.TryGetValue(docid, out HashSet<ICatalogImportPublication> items))
				return items.ToArray();
			return new ICatalogImportPublication[0];
		}

		/**
		 * Add built ICatalogImportPublication to reference target
		 */
		protected override bool AddReferenceTarget(ICatalogImportPublication e)
		{
			// Primary publications also become link targets, in addition to being grouped by
			// document.
			if(e is PrimaryCatalogPublication p)
				AddPrimaryTarget(p);
			if(!_map.TryGetValue(e.DocumentIdentifier, out HashSet<ICatalogImportPublication> hs))
			{
				hs = new HashSet<ICatalogImportPublication>();
				_map.Add(e.DocumentIdentifier, hs);
			}
			// False when the same publication is already recorded for this document.
			bool rs = hs.Add(e);
			return rs;
		}

		/**
		 * Add primary document registration target
		 */
		private void AddPrimaryTarget(PrimaryCatalogPublication e)
		{
			string path = e.PublicationIdentifier + ":" + e.DocumentIdentifier + ".html";
			// Lowercasing matches ExtractURIPath; for example, "P" and "Doc1" give "p:doc1.html".
			path = path.ToLower();
			Bucket bucket = GetBucket(path);
			if(bucket.AddTarget(e))
				TraceReferences("M2638-03: primary target " + path.Quote() + " added.");
		}

		/**
		 * Lookup ICatalogImportPublication stored with AddReferenceTarget()
		 */
		protected override IEnumerable<ICatalogImportPublication> LookupPublications(string path)
		{
			// Unlike QueryDocumentContentElements, this returns the live set rather than a copy.
			if(_map.TryGetValue(path, out HashSet<ICatalogImportPublication> xs))
				return xs;
			return new ICatalogImportPublication[0];
		}

		/**
		 * Traverse Tree and resolve absolute URIs references
		 * Note: need to create create new Bucket in tree to
		 * prevent attempt to resolve main document (not yet imported).
		 */
		protected override void ResolveReferences()
		{
			TraceReferences("M2638-04: catalog import has " + _tree.Count + " link-reference buckets ...");
			base.ResolveReferences();
			List<Bucket> buckets;
			lock(_tree)
				buckets = _tree.Values.ToList();
			foreach(Bucket b in buckets)
				if(!b.HasTarget)
					IsReferencePresentInCatalog(b);
			List<ICatalogImportLinkValidation> xs;
			lock(_validators)
				xs = _validators.ToList();
			TraceReferences("M2638-05: catalog import has " + xs.Count + " pending link-reference validators ...");
			// The snapshot is taken so validators registered during validation are not run in this
			// pass.
			ReferenceProgress.SetTotalWork(xs.Count(), false);
			foreach(ICatalogImportLinkValidation e in xs)
			{
				e.ValidateLinks(ImportContext);
				ReferenceProgress.WorkCompleted(1.0);
			}
			ReferenceProgress.TaskTerminated(this);
		}

		/**
		 * Check iff content is present in catalog and add
		 * Algorithms
		 */
		private bool IsReferencePresentInCatalog(Bucket bucket)
		{
			AttachmentRecord xdoc;
			// The attachment tag is the SHA-256 of the lowercased path, the same form used for
			// bucket keys.
			byte[] tag = bucket.Path.ToLower().ToSHA256();
			AttachmentQuery query = new AttachmentQuery {
				Forward = false
			};
			// Takes the first record that passes AttachmentFilter, if any.
			xdoc = Provider.Query(tag, query).Where(AttachmentFilter).FirstOrDefault();
			if(xdoc != null)
				bucket.AddTarget(xdoc);
			return xdoc != null;
		}

		private bool AttachmentFilter(AttachmentRecord record)
		{
			// Requires at least one signature by the import signer and a content type of exactly
			// "text/html".
			if(!record.Signatures.Any(e => e.Signer == ImportContext.Signer.KeyID) || record.ContentType != "text/html")
				return false;
			return true;
		}

		/**
		 * Helper extraction utility
		 */
		private string ExtractURIPath(string uri)
		{
			// "Doc.html?x=1#top" becomes "doc.html"; Split always yields at least one element, so
			// First cannot fail.
			string path = uri.Split('?', '#').First();
				path = path.ToLower();
				return path;
		}

		/**
		 * Find bucket in reference tree
		 */
		private Bucket GetBucket(string path)
		{
			Bucket bucket;
			lock(_tree)
			{
				// Creation happens under the tree lock, so concurrent callers receive the same
				// Bucket.
				if(!_tree.TryGetValue(path, out bucket))
				{
					bucket = new Bucket(path);
					_tree.Add(path, bucket);
				}
			}
			return bucket;
		}

		/**
		 * Link-Reference tree bucket
		 */
		private class Bucket
		{
			private readonly string _path;

			public string Path { get { return _path; } }

			/**
			 * Check if reference has target attached
			 */
			public bool HasTarget
			{
				get
				{
					// Each bucket has its own lock, separate from the tree lock.
					lock(_syncroot)
						return _targets.Any();
				}
			}

			/**
			 * Returns thread-safe listing of references
			 */
			public IEnumerable<object> References
			{
				get
				{
					// Returns a snapshot copy, so callers can enumerate it without holding the
					// lock.
					lock(_syncroot)
						return _references.ToList();
				}
			}

			/**
			 * Collection of references for tree-resolution (safe)
			 */
			private readonly object _syncroot = new object();
			private readonly HashSet<object> _references = new HashSet<object>();
			private readonly HashSet<object> _targets = new HashSet<object>();

			public Bucket(string path)
			{
				// A null path throws ArgumentNullException.
				_path = path ?? throw new ArgumentNullException();
			}

			/**
			 * Add reference to tree bucket
			 */
			public void AddReference(object e)
			{
				lock(_syncroot)
					_references.Add(e);
			}

			/**
			 * Add target to tree bucket
			 */
			public bool AddTarget(object e)
			{
				lock(_syncroot)
					return _targets.Add(e);
			}
		}
	}
}
