namespace BRIVOTEC.Security.Data
{
    /// <summary>
    /// Provides two details: quota and total available.
    /// </summary>
    public class QuotaAssertion
    {
        /// <summary>
        /// Provides the practical amount of space available.
        /// </summary>
        public long Quota;
        /// <summary>
        /// Provides the total amount of space that will be allocated if the operation is approved.
        /// </summary>
        public long Capacity;
    }
}
