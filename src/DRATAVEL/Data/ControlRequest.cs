namespace DRATAVEL.Data
{
    /// <summary>
    /// CONTROL request: the action to run.
    /// </summary>
    public class ControlRequest
    {
        public string Action;
    }
}
