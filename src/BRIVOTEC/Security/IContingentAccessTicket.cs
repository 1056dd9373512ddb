namespace BRIVOTEC.Security
{
    using BRIVOTEC.Security.Data;
    using System;
    using System.Security.Cryptography.X509Certificates;

    /// <summary>
    /// A contingent access-ticket: the host-signed grant of a contingent to one client key.
    /// </summary>
    public interface IContingentAccessTicket
    {
        X509Certificate2 ClientCertificate { get; }
        string ContingentName { get; }
        DateTime CreatedTime { get; }
        string[] GroupNames { get; }
        CubeNetPublicKeyInfo UserKey { get; }
        Exception Error { get; }
        string UserName { get; }
        AccessTicketSignature[] Signatures { get; }
        byte[] TicketKey { get; }
        QuotaAssertion Quota { get; }
        bool IsValid { get; }

        /// <summary>
        /// Validates the ticket signature(s) with certificates found by the lookup.
        /// </summary>
        bool ValidateSignatures(Func<string, X509Certificate2> certlookup);
    }
}
