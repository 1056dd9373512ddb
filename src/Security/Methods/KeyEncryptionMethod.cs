namespace Security.Methods
{
    /// <summary>
    /// How a key cryptogram wraps its key; written after the cryptogram type.
    /// </summary>
    public enum KeyEncryptionMethod
    {
        KemRsaOaep = 1,
    }
}
