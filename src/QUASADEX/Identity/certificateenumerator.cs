using System.Collections.Generic;

using QUASADEX.Interfaces;

namespace QUASADEX.Identity
{
	/// <summary>
	/// abstract class for the certificate enumerators.
	/// </summary>
	internal abstract class CertificateEnumerator
	{
		#region constructors

		/// <summary>
		/// constructs the certificate enumerator.
		/// </summary>
		protected CertificateEnumerator()
		{
		}
		#endregion

		#region public methods

		/// <summary>
		/// gets the collection of references.
		/// </summary>
		/// <returns>the references.</returns>
		public abstract IEnumerable<IIdentityReference> Execute();
		#endregion
	}
}
