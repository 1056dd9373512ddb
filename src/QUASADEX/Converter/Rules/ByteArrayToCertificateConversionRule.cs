/*
 * Loads a certificate from a byte array through CertificateFactory after two format checks,
 * logging each failure with a hex dump of the input.
 */
using System;
using QUASADEX.Exceptions;
using QUASADEX.Interfaces;
using QUASADEX.Language.Syntax;
using Security;
using QUASADEX.Extensions;
using Common;
using LogObject = Common.Log;
using ExceptionObject = Common.ExceptionExtensions;

namespace QUASADEX.Converter.Rules
{
    /// <summary>
    /// The byte-array to certificate conversion rule.
    /// </summary>
    public class ByteArrayToCertificateConversionRule : ConversionRule
    {
        #region fields
        /// <summary>
        /// Arrays shorter than this are rejected as malformed before any parsing.
        /// </summary>
        public const int EncodedCertificateMinimumLength = 32;
        #endregion

        #region methods
        protected override object OnApply(IExecutionContext ec, object argument)
        {
            // The cast sits outside the try, so a non-byte[] argument throws InvalidCastException
            // without the log entry.
            byte[] bytes = (byte[])argument;

            try
            {
                /*
                 * check prior to (legacy x509 serialized) conversion. we can assume byte[] without extra header is x509...
                 */
                if (bytes.Length < EncodedCertificateMinimumLength)
                {
                    throw new CertificateConversionException("E2481-01: certificate malformed.");
                }

                byte bfirst = bytes[0];

                /*
                 * check for MIME byte-encoded (X509 .cer) certificate..
                 */
                if (bfirst == 0x30)
                {
					// Input whose first byte is 0x30 is refused outright instead of being parsed.
					throw new NotSupportedException("E2072-09: [Legacy1736Converter] is not longer supported.");
				}
				else
                {
					return CertificateFactory.LoadCertificate(bytes, null);
                }
            }
            catch (Exception ex)
            {
                // The catch covers the checks above as well as the loader, so each failure is
                // logged with exception data and hex dump, then rethrown with its original stack
                // trace.
                LogObject.CreateWarning().WithHeader("E2484-12: certificate loading error:\n{0}", ex.ToSummaryString()).WithExceptionData(ex).WithData(Common.HexDump.Convert(bytes, 16)).Submit();
                throw;
            }
        }
        #endregion
    }
}
