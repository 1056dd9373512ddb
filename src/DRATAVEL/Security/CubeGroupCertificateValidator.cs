/*
 * Supplies signer certificates to the inherited group certificate logic by looking up each
 * signer's user name and key identifier through the function call context; a null context is
 * rejected at construction.
 */
using System;
using System.Security.Cryptography.X509Certificates;

using global::Security.Context;
using global::Security.P4536;
using global::Security.P4536.Data;

using DRATAVEL.Network.Abstract;

using Log = Common.Log;

namespace DRATAVEL.Security
{
	internal class CubeGroupCertificateValidator
		: GroupCertificateSerializerBase
	{
		public CubeGroupCertificateValidator(IFunctionCallContext fcc)
		{
			FCC = fcc ?? throw new ArgumentNullException("fcc"); ;
		}
		public IFunctionCallContext FCC { get; }

		protected override X509Certificate2? ResolveSigner(GroupSignerReference sigref)
		{
			return CubeHostCertificateResolver.LookupCertificate(FCC, sigref);
		}
	}
}
