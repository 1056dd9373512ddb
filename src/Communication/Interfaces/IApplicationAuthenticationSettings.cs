using System;

namespace Communication.Interfaces
{
/// <summary>
/// Contract for describing authentication behaviour in an application, such as a web or service host.
/// </summary>
/// <remarks>
/// <para>
/// Anonymous mode allows web sites to be served without any logging in. This is for an Internet hosting experience that
/// does not require logging in. 
/// </para>
/// </remarks>
public interface IApplicationAuthenticationSettings : IServiceProvider
{
    /// <summary>
    /// Specifies whether anonymous access is allowed
    /// </summary>
    bool AllowAnonymous { get; }
}
}
