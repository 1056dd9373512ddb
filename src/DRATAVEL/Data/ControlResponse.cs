namespace DRATAVEL.Data
{
    /// <summary>
    /// CONTROL response: the action's output.
    /// </summary>
    public class ControlResponse
    {
        public string ContentType;

        public byte[] Content;
    }
}
