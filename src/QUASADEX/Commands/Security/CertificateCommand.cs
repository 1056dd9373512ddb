/*
 * Abstract base for certificate commands; it adds nothing to SecurityCommand and only groups its
 * subclasses.
 */
namespace QUASADEX.Commands.Security;

using Commands.Identity.Locators;
using Common;

public abstract class CertificateCommand : SecurityCommand
    {
    }
