namespace DRATAVEL.Security
{
    /// <summary>
    /// Signs attachment data and verifies such signatures.
    /// </summary>
    public interface IAttachmentSigner
    {
        byte[] Sign(string keyid, byte[] tobesigned);

        bool Verify(string keyid, byte[] tobesigned, byte[] verifydata);
    }
}
