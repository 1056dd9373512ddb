namespace Security.P4536
{
    /** Describes how a member is present.
     **/
    public enum GroupMemberDisposition
    {
        /** The member is not present.
         **/
        Unavailable  = 0,

        /** The member is available to act.
         **/
        Present      = 1,
    }
}
