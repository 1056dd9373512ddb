namespace BRIVOTEC.Network.Services.Resolver
{
	public enum ServiceAdapterState
    {
        /// <summary>
        /// Initial is internal only; Promoted marks a change from leaf mode to full router.
        /// </summary>
        Initial, // internal status
		Promoted // indicates the adapter is being promoted from leaf mode to full router
    }
}
