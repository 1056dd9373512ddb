namespace BRIVOTEC.Network.Logical.Data
{
	/// <summary>
	/// Service operations return one of these enumerables as the status value
	/// in the response message.
	/// </summary>
    public enum ServiceStatusCode
    {
		/// <summary>
		/// A value of success or zero must be interpreted as meaning the operation was successful.
		/// Failure cases must be set to non-zero values.
		/// </summary>
		Successful = 0,
		/// <summary>
		/// Indicates the requested operation is not supported.
		/// </summary>
		RequestUnsupported = 1,
        /// <summary>
        /// Retryable failure; usually due to some kind of process conflict, memory exhaustion, or inability
        /// to handle the message.
        /// </summary>
        RequestFailed = 2,
		/// <summary>
		/// Indicates the access layer did not recognize the credentials provided.
		/// </summary>
		AuthenticationError = 3,
		/// <summary>
		/// Indicates that the credentials supplied did not allow the requested operation.
		/// </summary>
		AccessDenied = 5
	}
}
