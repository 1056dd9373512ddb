namespace BRIVOTEC.Security
{
    using Common;
    using System.Security.Cryptography;
    using BRIVOTEC.Security.Data;

    /// <summary>
    /// Generates access-token information.
    /// </summary>
    public static class AccessTokenFactory
    {
        /// <summary>
        /// Generates an access-token for the access-ticket.
        /// </summary>
        /// <param name="ticket">access-ticket to generate access-token for.</param>
        /// <returns></returns>
        public static AccessTokenInfo CreateAccessToken(IContingentAccessTicket ticket)
        {
            AccessTokenInfo ti = new AccessTokenInfo();
            // 16 random bytes give a 128-bit token with the top bit left as drawn.
            ti.AccessToken = AccessTokenFactory.CreateNonce(16, false);
            ti.CreationTime = UniqueTimeSource.GetUniqueTime();
            ti.TTL = 9999;
            return ti;
        }

        /// <summary>
        /// Generates a cryptographically strong pseudo-random number.
        /// </summary>
        /// <param name="numberofbytes">numberofbytes in random number to create.</param>
        /// <param name="clearmsb">true to clear the MSB.</param>
        /// <returns></returns>
        public static byte[] CreateNonce(int numberofbytes = 16, bool clearmsb = false)
        {
            // Zero bytes gives an empty array, but with clearmsb it throws
            // IndexOutOfRangeException. A negative count throws OverflowException.
            byte[] random = new byte[numberofbytes];
            RandomNumberGenerator.Create().GetBytes(random);
            // Clearing bit 7 of the first byte keeps a big-endian signed reading non-negative,
            // e.g. 0xF3 becomes 0x73.
            if (clearmsb) random[0] = (byte)(random[0] & 0x7F);
            return random;
        }
    }
}
