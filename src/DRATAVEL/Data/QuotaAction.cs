namespace DRATAVEL.Data
{
    /// <summary>
    /// Quota and voucher actions; the voucher actions are the root element names of the
    /// "cube/topup-4959" documents, and the quota procedure receives the name.
    /// </summary>
    public enum QuotaAction
    {
        Create,
        VoucherPush,
        VoucherInquiry,
        VoucherSetup,
        VoucherOptions
    }
}
