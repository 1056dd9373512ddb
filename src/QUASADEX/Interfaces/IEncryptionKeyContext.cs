/*
 * Secret key context that is either created fresh or loaded from a cryptogram, exposes the key ID
 * and key check bytes, and produces a cryptogram for another recipient.
 */
using Common;
using Common.Xml;

using QUASADEX;
using QUASADEX.Interfaces;

using QUASADEX.Commands.Security;



namespace QUASADEX.Interfaces
{
    [ObjectFactory]
    public interface IEncryptionKeyContext
    {
        #region Members

        bool IsLoaded { get; }

        string SecretKeyID { get; }

        byte[] KeyCheck { get; }

        void Create();
        bool Load(EncryptionCryptogram cryptogram);

        /// <summary>
        /// The global:: prefix forces the root Security namespace rather than one resolved relative
        /// to QUASADEX.
        /// </summary>
        EncryptionCryptogram
        Duplicate(global::Security.ISecurityPrincipal recipient, object format);

        #endregion
    }
}
