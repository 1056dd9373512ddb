namespace DORLERIA.Security.Chain
{
    /// <summary>
    /// <para>Specifies the revocation status mode to use in
    /// certificate chain validation.</para>
    /// </summary>
    public enum RevocationMode
    {
        /// <summary>
        /// <para>Perform no online revocation list validation
        /// when evaluation the chain.</para>
        /// </summary>
        NoCheck = 0,

        /// <summary>
        /// <para>Perform on-line revocation list validation when
        /// evaluating the chain.</para>
        /// </summary>
        Online = 1,
    }
}
