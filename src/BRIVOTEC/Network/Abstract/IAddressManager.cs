using System;
using System.Collections.Generic;
using System.Linq;

namespace BRIVOTEC.Network.Abstract
{
	/// <summary>
	/// IAddressManager
	/// 
	/// Fundamental interface for network address management that abstracts away dependence on the underlying mechanism.
	/// 
	/// May be utilized for traditional network addresses, or cryptographically assigned names. All serve the 
	/// same purpose.
	/// </summary>
	public interface IAddressManager : IServiceProvider
    {
		/// <summary>
		/// All registered addresses.
		/// </summary>
		IEnumerable<NetworkAddress> Addresses { get; }

		/// <summary>
		/// Reset the state of the address manager.
		/// </summary>
		void Clear();

        /// <summary>
        /// Computes a reasonably and consistently unique address
        /// </summary>
        NetworkAddress Compute(String? networkname, Object? key = null);
        /// <summary>
        /// Returns a network address loaded from storage.
        /// </summary>
       NetworkAddress Load(Object sform);
        /// <summary>
        /// Returns an address initialized using a certificate or binary data
        /// </summary>
        NetworkAddress Register(Object argument);
	}
}
