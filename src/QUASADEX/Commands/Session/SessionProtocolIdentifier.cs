/*
 * Session transport identifiers 0 to 6, with Unspecified as the zero default.
 */
namespace QUASADEX.Commands.Session
{

public enum SessionProtocolIdentifier
{
    Unspecified = 0,
    HTTP        = 1,
    AppDomain   = 2,
    TCP         = 3,
    Process     = 4,
    Routing     = 5,
    NamedPipe   = 6
}
}
