using QUASADEX.Interfaces;

namespace QUASADEX.Trust
{
	internal partial class TrustCollectionQualificationContext : ITrustQualificationContext
	{
		private readonly ITrustCollection		_collection;
		public string DomainName { get; }
		/// <summary>
		/// Always zero, so every qualification with this context counts as top level for logging.
		/// </summary>
		public int NestingDepth { get { return 0; } }
		public TrustCollectionQualificationContext(TrustCollection collection)
		{
			_collection					= collection;
		}
		/// <summary>
		/// A collection is not qualified again through its own cascade.
		/// </summary>
		public bool ShouldCascadeInto(ITrustCollection collection, object subject, object intent)
		{
			return collection != _collection;
		}
	}
}
