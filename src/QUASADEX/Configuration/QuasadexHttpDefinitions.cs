namespace QUASADEX.Configuration
{
		/// <summary>
		/// Collection of definitions QUASADEX uses.
		/// </summary>
    public static class QuasadexHttpDefinitions
		{
			/// <summary>
			/// If a client provides an unsupported authentication method then
			/// this one will be set as the default if anonymous authentication
			/// is permitted.
			/// </summary>
			public const string AnonymousAuthenticationProtocol = "anonymous";

			/// <summary>
			/// X-QUASADEX-AuthMethod: ecap
			/// </summary>
			public const string ECAP = "ecap";

			/// <summary>
			/// Name of the header that carries the authentication method.
			/// </summary>
			public const string AuthenticationMethodHeaderName = "X-QUASADEX-AuthMethod";
		}
}
