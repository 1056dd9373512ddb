namespace DRATAVEL.Data
{
    /// <summary>
    /// DELETE response.
    /// </summary>
    public class DeleteResponse
    {
    }
}
