using System;
using QUASADEX.Interfaces;
using System.Collections.Generic;
using Security;

namespace QUASADEX.Catalog.Abstract
{
	/**
	* Search argument parameters.
	*/
	public class CatalogSearchParameters
	{
		/// <summary>
		/// Lists start empty and are never null, so the "null accepts all" wording cannot arise
		/// here; an empty list is what callers see.
		/// </summary>
		private readonly List<object> _contenttypes = new List<object>();

		private readonly List<string> _acceptkeys = new List<string>();

		//

		/**
		 * The allowed list of public key identifiers that can sign the
		 * search artifacts. Null allows any.
		 */
		public IEnumerable<string> AcceptSignerKeyIdentifiers
		{
			get { return _acceptkeys; }
		}

		/**
		 * List of content types allowed, Null accepts all.
		 */
		public IEnumerable<object> ContentTypes
		{
			get { return _contenttypes; }
		}

		/**
		 * The value is exclusive such that results must be strictly
		 * before the value. For forward searches this value must be
		 * DateTime.MaxValue. Also see Forward.
		 */
		public DateTime NotAfter
		{
			get; set;
		}

		/**
		 * The value is exclusive such that results must be striclty
		 * after the value. This vale will be used automatically if
		 * forward=true. If Forward is false this value must be
		 * DateTime.MinValue. Also see Forward.
		 */
		public DateTime NotBefore
		{
			get; set;
		}

		/**
		 * When true, iterate indefinately. The
		 * implementation's behavior is as follows:
		 * 
		 * When true:
		 * - NotBefore: must be DateTime.MinValue, if not will throw.
		 * - NotAfter: must be DateTime.MaxValue, if not will throw.
		 * 
		 * When false:
		 * - NotBefore: when not specified will be set to DateTime.MinValue.
		 * - NotAfter: when not specified will be set to the current time.
		 */
		public Boolean Forward
		{
			get; set;
		}

		//

		public void AddAcceptSigner(ISecurityPrincipal principal)
		{
			// Signer keys and group names share one list of accepted identifiers.
			_acceptkeys.Add(principal.KeyID);
		}

		public void AddAcceptSigner(IGroupHandleWithName group)
		{
			_acceptkeys.Add(group.GroupName);
		}

		public void AddContentType(Object type)
		{
			// Null is rejected, so every entry in ContentTypes is non-null.
			if (type == null)
				throw new ArgumentNullException();

			_contenttypes.Add(type);
		}
	}
}
