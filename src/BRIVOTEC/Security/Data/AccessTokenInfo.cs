using System;

namespace BRIVOTEC.Security.Data
{
    /// <summary>
    /// Provides a grant of access to another network.
    /// </summary>
    public class AccessTokenInfo
    {
        /// <summary>
        /// The access token data.
        /// </summary>
        public byte[] AccessToken;
        /// <summary>
        /// The validity of the token in minutes.
        /// </summary>
        public int TTL;
        /// <summary>
        /// When the security token was created.
        /// </summary>
        public DateTime CreationTime;
    }
}
