/*
 * Decides yes or no on an attachment signature sent with a web request, and reports the outcome in
 * a SignatureStatus instead of throwing. VerifyAttachmentSignature checks that the caller is
 * authenticated and may sign for the referenced signer, resolves the signer's certificate through
 * LookupSigner, and verifies the signature over the anchor key and attach parameters. All tracing
 * and warning output depends on whether class tracing is enabled for this type.
 */
namespace DRATAVEL.Network
{
    using System;
    using DRATAVEL.Converters;
    using DRATAVEL.Data;
    using DRATAVEL.Exceptions;
    using DRATAVEL.Network.Abstract;
    using DRATAVEL.Security;
    using Common;
    using global::Security.Context;
    using System.Security.Cryptography.X509Certificates;

    /// <summary>
    /// The [<see cref="HostSignatureValidator"/>] class implements the
    /// signature validator for host-based web requests.
    /// </summary>
    /// <remarks>
    /// This class validates an attachment signature, designed specifically for
    /// attachment requests via web API. In this context, the target attachment
    /// body is already submitted as part of the initial request, where we need
    /// to make a "yes" or "no" decision. While more sophisticated structures,
    /// for example based on an initial attachment consensus, are conceivable,
    /// we consciously do not provide this for host-post and web requests, which
    /// should not require the overhead of full atttachment consensus protocols.
    /// </remarks>
    internal class HostSignatureValidator
    {
        protected bool ShowVerbose
            => Common.ClassTrace.IsTraceEnabled(typeof(HostSignatureValidator));

        protected bool ShowSignature
            => this.ShowVerbose;

        protected bool ShowWarnings
            => this.ShowVerbose;

        public override string ToString()
            => this.GetType().Name;

        protected void Trace(bool condition, string message, params object[] data)
        {
            if (condition)
            {
                Log.CreateDebug()
                    .WithHeader("[{0,-30}] {1}", this, message)
                    .WithData(data)
                    .Submit();
            }
        }

        /// <summary>
        /// Raises AttachmentSignatureException with the given message, or a generic one when
        /// message is null; inside VerifyAttachmentSignature that exception is caught and stored as
        /// the status error.
        /// </summary>
        protected void Check(bool condition, string message = null)
        {
            if (!condition)
            {
                throw new AttachmentSignatureException(message ?? "E4509-23: CUBE signature validator check.");
            }
        }

        protected void CheckSignerAccess(
            IFunctionCallContext fcc,
            IAuthorizationTicket ticket,
            SignerReference sigref)
        {
            // A caller signing as themselves needs no grant; only when the ticket user differs
            // from the signer's user is ATTACH_SIGN permission checked, and a refusal throws.
            if (ticket.UserName != sigref.UserName)
            {
                if (!fcc.DispatcherR.CheckAccess(ticket, PermissionLevel.ATTACH_SIGN, sigref))
                {
                    throw new AttachmentAccessException("E4838-14: attachment signer access not permitted.");
                }
            }
        }

        public SignatureStatus VerifyAttachmentSignature(
            IFunctionCallContext fcc,
            byte[] anchorkey,
            AttachParameters p,
            AttachmentSignature asig)
        {
            var ticket = fcc.Ticket;
            var status = new SignatureStatus();

            // Each failing step throws, so the first failed check ends the try block and the
            // caught exception becomes status.Error; exceptions from this block do not reach the
            // caller.
            try
            {
                this.Trace(this.ShowSignature,
                    "M4288-11: CUBE method ATTACH signature validation ...",
                    asig.ToDebugString(),
                    ticket.ToDebugString());

                this.Check(ticket.UserName != default, "E4288-12: authentication required.");

                var signerRef = asig.GetSignerReference();

                this.CheckSignerAccess(fcc, ticket, signerRef);

                var signer = this.LookupSigner(fcc, signerRef);

                this.Check(signer != default, "E4509-26: attachment signer not resolved.");

                status.Signer = signerRef;

                // The verifier checks the signature against data rebuilt here from anchorkey and
                // p, not against anything carried inside asig.
                var anchorData = new AttachmentToBeSigned(anchorkey, p);

                var verifier = new AttachmentSignatureFormatter(signer);

                status.IsValid = verifier.VerifySignature(anchorData, asig);
            }
            catch (Exception e)
            {
                status.Error = e;
            }
            finally
            {
                // The finally block settles the outcome: a caught exception is logged as a warning
                // only when tracing is on, while a signature that simply failed to verify gets a
                // CubeSignatureException as its error, so Error is null only for a valid
                // signature.
                if (status.Error != null)
                {
                    if (this.ShowWarnings)
                    {
                        Log.Create(LogSeverity.Warning)
                            .WithHeader("W4510-09: CUBE attachment signature was NOT accepted: " + status.Error.Message)
                            .WithExceptionData(status.Error)
                            .Submit();
                    }
                }
                else
                {
                    if (!status.IsValid)
                    {
                        status.Error = new CubeSignatureException("E4509-32: CUBE attachment signature validation failed.");
                    }
                }
            }

            return status;
        }

        /// <summary>
        /// Walks the certificates stored for the signer reference, skips any whose type is not
        /// "X.509", and stops at the first one that loads; certificates that fail to load are
        /// logged and passed over, and if none loads an ApplicationException is thrown, so the
        /// method never returns null.
        /// </summary>
        public IAttachmentSigner LookupSigner(IFunctionCallContext fcc, SignerReference sigref)
        {
            IAttachmentSigner signer = null;

            this.Trace(this.ShowVerbose, $"R4288-14: CUBE host certificate lookup {sigref.UserName} ...", sigref.ToDebugString());

            foreach (var cert in fcc.DA.CertificateLookup(sigref))
            {
                if (cert.CertificateType == "X.509")
                {
                    if (TryLoadX509Signer(cert.Encoded, out signer)) break;
                }
            }

            if (signer == null)
            {
                throw new ApplicationException("E4288-15: signer certificate not found.");
            }

            return signer;
        }

        /// <summary>
        /// Reports a bad certificate encoding through false and a warning log rather than an
        /// exception, letting LookupSigner go on to the next certificate.
        /// </summary>
        private bool TryLoadX509Signer(byte[] encoded, out IAttachmentSigner result)
        {
            try
            {
                var x509 = new X509Certificate2(encoded);
                result = new X509AttachmentSigner(x509);
                return true;
            }
            catch (Exception exception)
            {
                Log.CreateWarning()
                    .WithHeader($"W4288-17: CUBE certificate loading error [{exception.GetType().Name}]:", exception)
                    .Submit();
                result = null;
                return false;
            }
        }
    }
}
