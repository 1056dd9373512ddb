/*
 * Initializes an authentication session for an execution target from a method descriptor.
 */
using QUASADEX.Commands.Security;
using Security.Interfaces.Authentication;

namespace QUASADEX.Interfaces
{

public interface IAuthenticationServiceDriver
{
    IAuthenticationSession Initialize(IExecutionTarget target, AuthenticationMethodDescriptor descriptor);
}
}
