using QUASADEX.Interfaces;

namespace QUASADEX.Trust
{
	/// <summary>
	/// Chooses the trust collection a subject is qualified in: the collection that holds the
	/// subject, else the one asking.
	/// </summary>
	internal static class CollectionSelector
	{
		public static ITrustCollection SelectCollection(ITrustCollection collection, Subject subject)
		{
			return subject.Parent ?? collection;
		}
	}
}
