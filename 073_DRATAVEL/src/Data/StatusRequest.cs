namespace DRATAVEL.Data
{
    /// <summary>
    /// STATUS request; Action selects an optional status section.
    /// </summary>
    public class StatusRequest
    {
        public string Action;
    }
}
