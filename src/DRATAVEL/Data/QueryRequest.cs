namespace DRATAVEL.Data
{
    /// <summary>
    /// QUERY request: the anchor and the selection.
    /// </summary>
    public class QueryRequest
    {
        public byte[] AnchorKey;

        public QueryParameters Parameters;
    }
}
