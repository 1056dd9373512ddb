namespace DRATAVEL.Data
{
    /// <summary>
    /// The answer to a request that failed, with the error's summary text.
    /// </summary>
    public class ErrorIndication
    {
        public string ErrorMessage;
    }
}
