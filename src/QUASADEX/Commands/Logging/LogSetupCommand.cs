/*
 * Declares empty request and response types for log setup.
 */
using Common;

using QUASADEX.Attributes;
using QUASADEX.Interfaces;

namespace QUASADEX.Commands.Logging
{
    public class LogSetupRequest { }

    public class LogSetupResponse { }
}
