using System;
using System.IO;
using System.Text;
using Cube.Diagnostics;
using Cube.Exceptions;
using Common;
using Cube.Interface.Messages;

namespace Cube.Interface.Certificates
{
    /* ---------------------------------------------------------------------- */
    /// ServiceCertificateSerializer
    ///
    /// <summary>
    /// Provides serialization of node service certificates.
    /// </summary>
    ///
    /// <remarks>
    /// Node certificates serialization is NON-DETERMINISTIC; only the service
    /// data layer is guaranteed to be canonical.
    /// </remarks>
    /* ---------------------------------------------------------------------- */
    public class ServiceCertificateSerializer
    {
        /* ------------------------------------------------------------------ */
        /// Verbose
        ///
        /// <summary>
        /// Gets a value indicating whether extended debugging through this
        /// component is enabled.
        /// </summary>
        ///
        /* ------------------------------------------------------------------ */
        protected bool Verbose
            => ClassTrace.IsTraceEnabled(typeof(ConsensusNodeCertificatesVerboseTraceFlag));

        /* ------------------------------------------------------------------ */
        ///
        /// EncodeToBeSigned
        ///
        /// <summary>
        /// Encode the certificate data before it is signed, in order to
        /// produce a secure hash against which we can calculate a signature.
        /// </summary>
        ///
        /* ------------------------------------------------------------------ */
        public byte[] EncodeToBeSigned(NodeCertificateParameters parameters)
        {
            // Includes the fields we want to be tamper-proof.
            var ms = new MemoryStream();
            // The version and the purpose tag 1 lead the to-be-signed bytes, so they can never be
            // mistaken for an encoded certificate (purpose 2) or certificate data (purpose 3).
            ms.WriteVarInteger(FormatVersion);
            ms.WriteVarInteger(1);
            ms.WriteVarBuffer(parameters.ServiceIdentifier);
            ms.WriteVarInteger((long)parameters.ServiceLevel);
            ms.WriteString(parameters.SignerKeyID);
            // IssuedTime is written as raw ticks, so the same instant with a different
            // DateTimeKind gives the same bytes.
            ms.WriteVarInteger(parameters.IssuedTime.Ticks);
            if (Verbose) {
                Log.Debug("M2287-23: node service certificate tobesigned {0} issued {1}:\n{2}",
                    DigestFormatter.To7String(ms.ToArray().ToSHA256()),
                    DateTimeEncoding.UniversalTimeToString(parameters.IssuedTime),
                    HexDump.Convert(ms.ToArray(), 16));
            }
            // The trace above only reads the stream; the bytes returned are the same with tracing
            // on or off.
            return ms.ToArray();
        }

        /* ------------------------------------------------------------------ */
        ///
        /// EncodeCertificate
        ///
        /// <summary>
        /// Encode the certificate actually stored, transmitted or otherwise
        /// validated.
        /// </summary>
        ///
        /* ------------------------------------------------------------------ */
        public byte[] EncodeCertificate(INodeServiceCertificate certificate)
        {
            var ms = new MemoryStream();
            // The layout is version, purpose 2, level, ticks, data; DecodeCertificate reads fields
            // in exactly this order.
            ms.WriteVarInteger(FormatVersion);
            ms.WriteVarInteger(2);
            ms.WriteVarInteger((int)certificate.ServiceLevel);
            ms.WriteVarInteger(certificate.IssuedTime.Ticks);
            ms.WriteVarBuffer(certificate.CertificateData);
            return ms.ToArray();
        }

        /* ------------------------------------------------------------------ */
        /// DecodeCertificate
        ///
        /// <summary>
        /// Decodes the encoded service certificate.
        /// </summary>
        /* ------------------------------------------------------------------ */
        public INodeServiceCertificate DecodeCertificate(byte[] data)
        {
            var ms = new MemoryStream(data);

            var version = ms.ReadVarInteger();
            // A version other than FormatVersion is rejected before any field is read.
            if (version != FormatVersion) {
                throw new CertificateSerializationException(
                    "E2287-14: CUBE unsupported certificate format.");
            }

            var decodedPurpose = ms.ReadVarInteger();
            if (2 != decodedPurpose) {
                throw new CertificateSerializationException(
                    "E2287-15: CUBE unexpected purpose identifier.");
            }

            // The level is cast without range checks, so an undefined value decodes without error;
            // IsStorageMember then treats it as inactive.
            var level = (NodeServiceLevel)(int)ms.ReadVarInteger();
            // Ticks are read back as UTC whatever kind the encoded time had.
            var issuedtime = new DateTime(ms.ReadVarInteger(), DateTimeKind.Utc);
            var certificatedata = ms.ReadVarBuffer();
            // The decoded certificate always has a default ValidatedTime, so IsValid is false
            // until some other step sets it.
            return new TransmittedNodeServiceCertificate(level, certificatedata,
                issuedtime);
        }

        /* ------------------------------------------------------------------ */
        ///
        /// EncodeCertificateData
        ///
        /// <summary>
        /// Encode certificate data and signer for transmission.
        /// </summary>
        ///
        /// <remarks>
        /// An unsigned certificate with distribution data contains sufficient
        /// information to validate a certificate, but not all data needed to
        /// build a new certificate.
        /// </remarks>
        ///
        /* ------------------------------------------------------------------ */
        public byte[] EncodeCertificateData(string signerkeyid, byte[] signature)
        {
            var ms = new MemoryStream();
            ms.WriteVarInteger(FormatVersion);
            ms.WriteVarInteger(3);
            // The signer key id must be Base32 text; DecodeCertificateData reverses this with
            // Base32Encoding.GetString.
            ms.WriteVarBuffer(Base32Encoding.GetBytes(signerkeyid));
            ms.WriteVarBuffer(signature);
            return ms.ToArray();
        }

        /* ------------------------------------------------------------------ */
        /// DecodeCertificateData
        ///
        /// <summary>
        /// Decodes the encoded service certificate distribution.
        /// </summary>
        /* ------------------------------------------------------------------ */
        public byte[] DecodeCertificateData(byte[] data, out string keyid)
        {
            var ms = new MemoryStream(data);

            var version = ms.ReadVarInteger();
            if (version != FormatVersion) {
                throw new CertificateSerializationException(
                    "E2287-19: CUBE unsupported certificate format.");
            }

            var decodedPurpose = ms.ReadVarInteger();
            // Purpose 3 marks signer and signature data; certificate bytes (purpose 2) fed in here
            // are rejected.
            if (3 != decodedPurpose) {
                throw new CertificateSerializationException(
                    "E2287-20: CUBE unexpected purpose identifier.");
            }

            keyid = Base32Encoding.GetString(ms.ReadVarBuffer());
            var signature = ms.ReadVarBuffer();
            return signature;
        }

        /* ------------------------------------------------------------------ */
        /// FormatVersion
        ///
        /// <summary>
        /// Format version of node service certificate serialization.
        /// </summary>
        ///
        /// <remarks>
        /// This is NOT the PURPOSE component of the serialized data. USE THE
        /// SERVICE CERTIFICATE PURPOSE OID for ASN.1 IDENTIFIER.
        /// </remarks>
        ///
        /* ------------------------------------------------------------------ */
        public const long FormatVersion = 0x08EF; // 2287
    }
}
