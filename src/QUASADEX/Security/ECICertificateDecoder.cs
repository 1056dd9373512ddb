/*
 * Unwraps an argument step by step until it is a certificate: a BinaryContentSpecifier is replaced
 * by its Data, and a byte array is converted by ByteArrayToCertificateConversionRule, with the
 * loop re-checking each result. A certificate is returned unchanged; anything else, including
 * null, raises ControllerArgumentException.
 */
using QUASADEX.Commands.Content.Specifiers;
using QUASADEX.Converter.Rules;
using QUASADEX.Exceptions;
using QUASADEX.Interfaces;
using Common;
using Security;

namespace QUASADEX.Security
{
    public class ECICertificateDecoder : CertificateDecoder
    {
        public override ICertificate DecodeCertificate(IExecutionContext ec, object argument)
        {
            while (true)
            {
                if (argument is ICertificate)
                {
                    return (ICertificate)argument;
                }

                if (argument is BinaryContentSpecifier)
                {
                    argument = ((BinaryContentSpecifier)argument).Data;
                }
                else if (argument is byte[])
                {
                    argument = new ByteArrayToCertificateConversionRule().Apply(ec, argument);
                }
                else
                {
                    throw new ControllerArgumentException(this, "cannot use [" + argument + "] as a certificate.");
                }
            }
        }
    }
}
