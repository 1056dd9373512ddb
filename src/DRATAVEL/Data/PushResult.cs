namespace DRATAVEL.Data
{
    /// <summary>
    /// PUSH result: how many records were written.
    /// </summary>
    public class PushResult
    {
        public int RecordsWritten;
    }
}
