/*
 * Context that exchanges byte messages asynchronously through Transact and reports its completion
 * state, any error and the remote credential once known.
 */
namespace Security.P5191
{
    using System;
    using System.Threading.Tasks;

    public interface IP5191Context
    {
        Exception Error { get; }
        bool IsCompleted { get; }
        IP5191Credential RemoteCredential { get; }
        /// <summary>
        /// The caller sets both callbacks: one picks the local credential, the other returns a bool
        /// verdict on a credential.
        /// </summary>
        Func<IP5191Credential> SelectCredential { set; get; }
        Func<IP5191Credential, bool> ValidateCredential { set; get; }
        Task<byte[]> Transact(byte[] content);
        byte[] DeriveSessionKey(bool isresponder, byte[] tweak);
    }
}
