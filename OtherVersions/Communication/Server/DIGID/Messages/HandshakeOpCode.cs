using System.Security.Cryptography;

namespace Communication.Server.DIGID.Messages
{
    #region HandshakeOpCode enum
    /// <summary>
    /// HandshakeOpCode defines the supported communication flavors
    /// </summary>
    public enum HandshakeOpCode
    {
        /// <summary>
        /// The default HandshakeOpCode value is validate, with challenge numbered 1.
        /// </summary>
        validate,
        challenge,
    }
    #endregion
}
