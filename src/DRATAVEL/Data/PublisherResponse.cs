namespace DRATAVEL.Data
{
    /// <summary>
    /// The publisher's answer: "accepted", or "failed"/"error" with the error message.
    /// </summary>
    public class PublisherResponse
    {
        public string Disposition;

        public string ErrorMessage;
    }
}
