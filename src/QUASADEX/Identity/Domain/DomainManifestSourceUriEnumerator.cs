/*
 * Yields one https trust URL for a domain, built from the domain name, which appears both as host
 * and in the query, and the requested manifest kind.
 */
#region Imports

using System;
using System.Collections.Generic;
using Common;

#endregion Imports

namespace QUASADEX.Identity.Domain
	{ 
    internal class DomainManifestSourceUriEnumerator
		{
		readonly string	_domainname;
		public DomainManifestSourceUriEnumerator(string domainname)
			{
			_domainname	= domainname;
			}

		public IEnumerable<Uri> GetURLs(string what)
			{
			yield return new Uri("https://" + _domainname + "/trust?d=" + _domainname + "&f=b&k=" + what);
			}
		}
	}
