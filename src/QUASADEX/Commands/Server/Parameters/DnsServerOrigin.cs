/*
 * Origin of a DNS server setting, spaced 0, 10 and 20.
 */
namespace QUASADEX.Commands.Server.Parameters
{

public enum DnsServerOrigin
{
    Unspecified         = 0,
    CommandLine         = 10,
    ApplicationSettings = 20
}
}
