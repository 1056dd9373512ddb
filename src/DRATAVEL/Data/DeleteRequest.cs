namespace DRATAVEL.Data
{
    /// <summary>
    /// DELETE request.
    /// </summary>
    public class DeleteRequest
    {
        public byte[] ContentKey;
    }
}
