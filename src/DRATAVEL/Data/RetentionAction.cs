namespace DRATAVEL.Data
{
    /// <summary>
    /// Retention actions; the database procedures receive the name.
    /// </summary>
    public enum RetentionAction
    {
        Undefined = 0,
        Activate,
        Deactivate,
        AddPolicy,
        StampPolicy,
        ReplacePolicy,
        Inquiry,
        ListPolicies,
        StreamListing,
        ReleaseKeys,
        Delete,
        Query = ListPolicies
    }
}
