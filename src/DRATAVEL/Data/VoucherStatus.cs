namespace DRATAVEL.Data
{
    /// <summary>
    /// A user's voucher with the quota and capacity it gives and uses.
    /// </summary>
    public class VoucherStatus
    {
        public int VoucherID;

        public long QuotaLimit;

        public long CapacityLimit;

        public long QuotaPurchased;

        public long CapacityPurchased;

        public long QuotaUsed;

        public long CapacityUsed;

        public string ErrorMessage;
    }
}
