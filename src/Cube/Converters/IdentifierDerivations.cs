using Common;
using Cube.Converters;
using Security;
using System.Linq;


// Code to help generate various kinds of identifiers that are required in the CUBE protocol.
namespace Cube.Converters
{
    /// <summary>
    /// Builds colon-separated lookup keys. Every key starts with "quasadex" and a numeric tag that
    /// separates the key families.
    /// </summary>
    public static class IdentifierDerivations
    {
        /* ---------------------------------------------------------------------
         *  DerivePolicyApplicationKey
         * -------------------------------------------------------------------*/
        /// <summary>
        /// Generate and return a value that will lookup a [PolicyApplicationRecord].  The [policykey] identifies a
        /// specific policy and originates from the "key" clause of a policy definition.
        /// </summary>
        /// <param name="qname">The cq-name of the CUBE contingent that holds the policy (as well as the align).</param>
        /// <param name="policykey">The [policykey] that identifies a specific policy.</param>
        /// <returns>value that serves as a key to lookup a [PolicyApplicationRecord].</returns>
        public static string DerivePolicyApplicationKey(string qname, byte[] policykey)
        {
            // Example: qname "q1" gives "quasadex:2047:applier:q1:policy:" followed by the base32 form
            // of policykey.
            return new string[] { "quasadex", "2047", "applier", qname, "policy", policykey.ToBase32() }.ToSeparatorList(":");
        }

        /* ---------------------------------------------------------------------
         *  DeriveIndividualRetentionPolicyKey
         * -------------------------------------------------------------------*/
        /// <summary>Generate and return the key of the individual retention
        /// policy of a contingent.</summary>
        /// <param name="qname">The cq-name of the CUBE contingent that holds the
        /// policy (as well as the align).</param>
        public static string DeriveIndividualRetentionPolicyKey(string qname)
        {
            // Example: qname "q1" gives "quasadex:2047:individual:q1". Both 2047 keys share this prefix
            // and differ in the third part.
            return new string[] { "quasadex", "2047", "individual", qname }.ToSeparatorList(":");
        }

        /* ---------------------------------------------------------------------
         *  DeriveSubmissionReportIdentifier
         * -------------------------------------------------------------------*/
        public static string DeriveSubmissionReportIdentifier(ISecurityPrincipal signer, byte[] storageid, string specifier, byte[] dor = null)
        {
            // When no dor is given, the last part is the literal "head", so the report for the
            // head and reports for specific dor values get distinct keys.
            var ret = new string[] { "quasadex", "2048-SUR", "SubmissionReport", "storage",
                storageid.ToBase32(), "signer", signer.Name, "report", specifier,
                dor?.ToBase32() ?? "head" }.ToSeparatorList(":");
            return ret;
        }

        /* ---------------------------------------------------------------------
         *  DeriveSubmissionReceiptIdentifier
         * -------------------------------------------------------------------*/
        public static string DeriveSubmissionReceiptIdentifier(ISecurityPrincipal signer, byte[] dor)
        {
            // Unlike the report key, dor is required here. A null dor throws from the base32
            // conversion.
            var ret = new string[] { "quasadex", "2048-SUR", "SubmissionReceipt", "signer",
                signer.Name, "report", dor.ToBase32() }.ToSeparatorList(":");
            return ret;
        }

        /* ---------------------------------------------------------------------
         *  DeriveContingentServiceIdentifier
         * -------------------------------------------------------------------*/
        public static string DeriveContingentServiceIdentifier(string contingent, byte[] lna, string serviceid)
        {
            // The contingent and service identifier are inserted unchanged, and the lna is
            // base32-encoded.
            var ret = new string[] { "quasadex", "2051-SUR", "ContingentServiceIdentifier", contingent, lna.ToBase32(),
                    serviceid }.ToSeparatorList(":");
            return ret;
        }
    }
}
