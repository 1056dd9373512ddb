using Common;
using Common.Tokenization;
using ECICertificate = Security.Interfaces.Certificates.IECICertificate;
using Security.Interfaces.Certificates;
using System;

namespace Security
{
public static class ICertificateExtensions {
    /// <summary>
    /// The certificate must also implement IServiceProvider, or this cast throws.
    /// </summary>
    public static Key GetPublicKey(this ICertificate p) => ((IServiceProvider)p).GetService<ICertificateKey>().GetKey();

    /// <summary>
    /// Validate the trust-chain as provided with this certificate leading to the [ICertificate] on which
    /// the validation was performed.   This will fully validate the chain including constraints and
    /// runs side-effect and output methods  according to implemented entry validation.
    /// </summary>
    public static Key[] Validate(this ICertificate c, IServiceProvider p) =>
        ((IServiceProvider)c).GetService<ICertificateValidation>().Validate(p);

    public static string ToDebugString(this ICertificate c) {
        TokenWriter writer = new TokenWriter();

        writer.Write($"M2197-26: certificate [{((object)c).GetType().Name}]");

        if (c is ECICertificate cert) {

            // GetChainKeys throws until validation has stored the keys, so this output needs a
            // validated certificate.
            Key[]  keys = ((ICertificateChain)cert).GetChainKeys();
            int    ix   = 0;

            writer.Indent();

            foreach (var e in cert.Chain) {
                writer.WriteLine();
                // Padding aligns the key IDs. UPNs longer than 40 characters are not truncated.
                writer.Write(e.UPN.PadRight(40));
                writer.WriteSpace();
                // Keys run parallel to the chain, one per entry in the same order.
                writer.Write(keys[ix++].ID.To20String());
                writer.Indent();
                foreach (var cn in e.Constraints) {
                    writer.WriteLine();
                    writer.Write("- " + cn?.ToString());
                } // foreach constraint.
                writer.UnIndent();
            } // foreach chain entry.

            writer.UnIndent();

        } // ECIC certificate.

        return writer.Text;
    }
}
}
