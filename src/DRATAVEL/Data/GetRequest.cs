namespace DRATAVEL.Data
{
    /// <summary>
    /// GET request.
    /// </summary>
    public class GetRequest
    {
        public GetParameters Parameters;
    }
}
