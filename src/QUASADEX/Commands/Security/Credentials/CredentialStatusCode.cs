/*
 * Credential status codes with lowercase names, 0 to 6; unspecified is the zero default.
 */
namespace QUASADEX.Commands.Security.Credentials
{

public enum CredentialStatusCode
{
    unspecified          = 0,
    passwordoractivation = 1,
    passwordchallenge    = 2,
    activateconfirm      = 3,
    accepted             = 4,
    progress             = 5,
    unavailable          = 6
}
}
