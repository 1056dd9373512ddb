/*
 * Plain holder of a certificate, a key store and the requested StereoType kind, with no base
 * class.
 */
using QUASADEX;

namespace QUASADEX.Commands.Security;

public class CertificateLoadCommand
{
    public object Certificate, KeyStore;
    public StereoType KindRequested;
}
