namespace DRATAVEL.Data
{
    /// <summary>
    /// A quota or voucher action for a user.
    /// </summary>
    public class QuotaRequest
    {
        public QuotaAction Action;

        public string AffectedUserName;

        public string UserNameRestriction;

        public long CapacityRequested;

        public long QuotaRequested;

        public string VoucherCode;
    }
}
