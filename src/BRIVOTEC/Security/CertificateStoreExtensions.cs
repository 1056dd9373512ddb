using System.Text;
using BRIVOTEC.Security.Data;

namespace BRIVOTEC.Security;

/// <summary>
/// Defines a set of extension methods for the ICertificateStore interface.
/// </summary>

public static class CertificateStoreExtensions
{
    /// <summary>
    /// Converts the certificates to a debugging list.
    /// </summary>
    /// <param name="cs">The extended certificate store.</param>
    /// <returns>A string.</returns>
    public static string ToDebugString(this ICertificateStore cs)
    {
        // Create the builder
        StringBuilder builder = new StringBuilder();

        // Enumerate the certificates.
        foreach (CertificateSubjectStatus certificate in cs.Certificates)
        {
            // Append the information.
            builder.AppendFormat("D4748-02: [{0,-30}] {1}", certificate.Subject, certificate.NumberOfAcceptVoters);
            // Each certificate gets one line, with the subject left-aligned and padded to 30
            // characters, followed by the accept voter count. Longer subjects are not truncated.
            builder.AppendLine();
        }

        // Return the string representation
        return builder.ToString();
    }
}
