/*
 * Holds a decoded or assembled access ticket and tracks whether its signatures have been checked.
 * Property setters are internal so the serializer fills them, while IsValid, WasValidated and
 * Error change only through ValidateSignatures and AddSignature. Validation rebuilds the signed
 * fields from the current property values through AccessTicketSerializer, so signatures are
 * checked against a re-encoding, not the received bytes.
 */
namespace BRIVOTEC.Security
{
    using Common;
    using BRIVOTEC.Security.Data;
    using BRIVOTEC.Security.Exceptions;
    using Serialization.BER;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Security.Cryptography.X509Certificates;

    internal class ContingentAccessTicket : IContingentAccessTicket
    {
        private string _username;

        public X509Certificate2 ClientCertificate { get; internal set; }
        public string ContingentName { get; internal set; }
        public DateTime CreatedTime { get; internal set; }
        public string[] GroupNames { get; internal set; }
        public CubeNetPublicKeyInfo UserKey { get; internal set; }

        public Exception Error { get; private set; }
        public int ID { get; internal set; }
        public string UserName { get => this._username; internal set => this._username = value; }
        public AccessTicketSignature[] Signatures { get; internal set; }
        public byte[] TicketKey { get; internal set; }
        public QuotaAssertion Quota { get; internal set; }

        /// <summary>
        /// IsValid has meaning only once WasValidated is true; both start false.
        /// </summary>
        public bool IsValid { get; private set; }
        public bool WasValidated { get; private set; }

        public ContingentAccessTicket()
        {
        }

        /// <summary>
        /// debug-friendly output.
        /// </summary>
        /// <returns></returns>
        public override string ToString() => "CT(" + this.ID.ToString() + "," + this.UserName + ")";

        /// <summary>
        /// gets to-be-signed content of access-ticket.
        /// </summary>
        /// <returns>to-be-signed access-ticket content.</returns>
        private byte[] GetToBeSigned()
        {
            return new BERNodeCollection(AccessTicketSerializer.GetTicketTbs(this)).GetOuterBytes();
        }

        /// <summary>
        /// validates the ticket signature(s).
        /// </summary>
        /// <param name="certlookup">certificate lookup function.</param>
        /// <returns>if EC-DSA or RSA with SHA256 passed (for both ticket and certificates).</returns>
        public bool ValidateSignatures(Func<string, X509Certificate2> certlookup)
        {
            IEnumerable<BERNode> tbsticket;
            List<Exception> exceptions = new List<Exception>();
            // A ticket already found valid is not checked again, while an unchecked or invalid one
            // is validated again on each call.
            if (!this.WasValidated || !this.IsValid)
            {
                // Built once and enumerated for every signature; GetTicketTbs returns a List, so
                // each pass sees the same nodes.
                tbsticket = AccessTicketSerializer.GetTicketTbs(this);
                // No signatures counts as a failure, not as a pass.
                if (!this.Signatures.Any())
                {
                    exceptions.Add(new AccessTicketException("E4761-12: CUBE access-ticket signature missing."));
                }
                else
                {
                    foreach (AccessTicketSignature s in this.Signatures)
                    {
                        // Every signature must verify; lookup failures and unsupported algorithms
                        // are caught and collected along with mismatches, so one bad signature
                        // does not stop the rest being checked.
                        try
                        {
                            if (!AccessTicketSerializer.ValidateSignature(tbsticket, s, certlookup))
                            {
                                exceptions.Add(new AccessTicketException("E4761-15: CUBE access-ticket signature invalid."));
                            }
                        }
                        catch (Exception ex)
                        {
                            exceptions.Add(ex);
                        }
                    }
                }
                if (exceptions.Any())
                {
                    // Failures are combined into Error and IsValid stays false.
                    this.Error = new AggregateException(exceptions).PruneToSignificant();
                }
                else
                {
                    this.IsValid = true;
                }
                // Set on failure too, which is why the guard above also tests IsValid.
                this.WasValidated = true;
            }
            return this.IsValid;
        }

        /// <summary>
        /// Adds a signature to this ticket.
        /// </summary>
        /// <param name="signer">certificate of the signer to use.</param>
        public void AddSignature(X509Certificate2 signer)
        {
            // Signs the current field values at the current UTC time, so changing a field
            // afterwards makes this signature fail.
            AccessTicketSignature signature = AccessTicketSerializer.SignTicket(AccessTicketSerializer.GetTicketTbs(this), signer, DateTime.UtcNow);
            this.Signatures = Signatures.Concat(new AccessTicketSignature[] { signature }).ToArray();
            // Resets both flags so the next ValidateSignatures call checks every signature,
            // including the new one.
            this.WasValidated = false;
            this.IsValid = false;
        }
    }
}
