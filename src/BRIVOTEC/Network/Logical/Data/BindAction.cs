namespace BRIVOTEC.Network.Logical.Data
{
	/// <summary>
	/// Possible values of a bind action associated with a message transaction.
	/// </summary>
    public enum BindAction
    {
		/// <summary>
		/// Bind and Unbind attach or release a public identity; the other values cover connection,
		/// publication and route changes.
		/// </summary>
		Bind,
		Unbind,
		Connect,
		Disconnect,
		Publish,
		Revoke,
		RouteInsert,
		RouteDelete,
		BindRaw
	}
	/// <summary>
	/// Default leaves the choice of local or public bindings to the adapter.
	/// </summary>
	public enum BindScope
	{
		Default,
		Local,
		Public
	}
}
