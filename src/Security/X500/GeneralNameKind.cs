namespace Security.X500
{
    /// <summary>
    /// Values are the context tag numbers, and GeneralName casts them directly to and from tags.
    /// </summary>
    public enum GeneralNameKind 
    // rfc822Name      [1]     IA5String,
    // dNSName         [2]     IA5String,
    // x400Address     [3]     ORAddress,
    // directoryName   [4]     Name,
    // ediPartyName    [5]     EDIPartyName,
    // uniformResourceIdentifier   [6]     IA5String,
    // iPAddress       [7]     OCTET STRING,
    // registeredID    [8]     OBJECT IDENTIFIER
    {
        /// <summary>
        /// Only kinds 1 to 4 and 6 are decoded by GeneralName; the others throw
        /// NotImplementedException.
        /// </summary>
        rfc822Name = 1,
        dNSName = 2,
        x400Address = 3,
        directoryName = 4,
        ediPartyName = 5,
        uniformResourceIdentifier = 6,
        IPAddress = 7,
        registeredID = 8
    }
}
