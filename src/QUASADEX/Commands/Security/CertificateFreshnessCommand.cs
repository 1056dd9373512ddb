/*
 * Certificate command that carries only a Subject and has no syntax attribute.
 */
namespace QUASADEX.Commands.Security;

public class CertificateFreshnessCommand : CertificateCommand
    {
        public object Subject;
    }
