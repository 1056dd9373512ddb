using DORLERIA.Security.Data;
using Security.Context;
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;

namespace DORLERIA.Security
{
    /// <summary>
    /// <para>Specifies the intended usage of 
    /// a certificate.</para>
    /// </summary>
    public enum DORLERIACertificateUsage
    {
        /// <summary>
        /// <para>No specified key usage.</para>
        /// </summary>
        Unspecified = 0,

        /// <summary>
        /// <para>The server authentication extended key usage.</para>
        /// </summary>
        ServerAuthentication = 1,

        /// <summary>
        /// <para>The client authentication key usage.</para>
        /// </summary>
        ClientAuthentication = 2,

        /// <summary>
        /// <para>A TLS server's certificate, as the server authentication usage.</para>
        /// </summary>
        SecureSocketsLayer = ServerAuthentication,

        /// <summary>
        /// <para>A DORLERIA repository server's certificate, as the server authentication usage.</para>
        /// </summary>
        DORLERIARepositoryAuthority = ServerAuthentication,

        /// <summary>
        /// <para>A certificate the shell trusts (a repository's TLS certificate, a peer's key), as the
        /// usage an explicit acceptance (SetAccept, the trust file) sets.</para>
        /// </summary>
        Chat = ServerAuthentication
    }

    /// <summary>
    /// Contexts reach the manager either by loading certificate data from a stream or by being
    /// registered directly, and the Contexts property exposes them.
    /// </summary>
    public interface ICertificateManager
    {
        IEnumerable<ISecurityContext> Contexts {get;}

        ISecurityContext LoadCertificate(Stream source);

        Task<ISecurityContext> LoadCertificateAsync(Stream source);

        ISecurityContext RegisterContext(ISecurityContext context);

        /// <summary>
        /// nothrow defaults to false, so callers that omit it get the default behaviour.
        /// </summary>
        ISecurityContext LookupContext(string username, bool nothrow = false);

        /// <summary>
        /// The factory may be omitted, so implementations must accept a null factory.
        /// </summary>
        Task<ISecurityContext> LookupContextAsync(string username, Func<Task<ISecurityContext>> factory = null);
    }
}
