using System;

namespace DORLERIA.Security.Data
{
	///<summary>CertificateLookupResult - Gets/sets the outcome of a certificate lookup.</summary>
	public class CertificateLookupResult
	{
		/// <summary>
		/// Plain public fields, all null until assigned.
		/// </summary>
		public global::Security.Context.ISecurityContext Security;
		public Exception Error;
		public object ManifestEntry;
}}
