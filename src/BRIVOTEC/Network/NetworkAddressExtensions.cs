namespace BRIVOTEC.Network
{
    /// <summary>
    /// Extensions of <see cref="NetworkAddress"/>.
    /// </summary>
    public static class NetworkAddressExtensions
    {
        /// <summary>
        /// Returns a printable representation of this logical network address.
        /// </summary>
        /// <param name="lna">The logical network address.</param>
        /// <returns>The printable representation of this network address.</returns>
        public static string ToPrintableString(this NetworkAddress lna)
        {
            // Falls back from network name to ToString and then to "(?)" for a null address, so
            // the result is never null.
            string s = lna?.NetworkName ?? lna?.ToString() ??  "(?)";
            
            // Cut to 12 characters so it fits the 16-wide padded columns in Message.ToString.
            if (12 < s.Length) s = s.Substring(0, 12);

            return s;
        }
    }
}
