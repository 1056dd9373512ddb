/*
 * Adds helpers to ISecurityContext that build a GroupSignerReference from its identity and export
 * its certificate as raw encoded bytes or as a PKCS#7 collection.
 */
using System.Security;
using System.Security.Principal;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

using Common;
using Security.Context;
using Security.P4536.Data;
using DORLERIA.Diagnostics;

namespace DORLERIA.Security
{
  /// <summary>
  /// Provides extensions for security contexts.
  /// </summary>
  public static class DORLERIASecurityContextExtensions
  {
    public static GroupSignerReference GetGroupSignerReference(this ISecurityContext security)
    {
      var result = new GroupSignerReference();

      result.UserName = security.UserName;
      // The key identifier is included only for trusted names; otherwise the reference carries the
      // user name alone.
      result.KeyIdentifier = security.IsTrustedName ? security.KeyIdentifier : null;

      return result;
    }

    public static byte[] GetEncodedCertificate(this ISecurityContext security)
    {
      return security.GetX509Certificate2(false).RawData;
    }

    public static byte[] GetEncodedPkcs7(this ISecurityContext security)
    {
      return security.GetX509CertificateCollection().ExportPkcs7();
    }
  }
}
