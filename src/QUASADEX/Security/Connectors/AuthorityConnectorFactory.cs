using QUASADEX.Interfaces;
using QUASADEX.Operations;
using QUASADEX.Security.Operations;

namespace QUASADEX.Security.Connectors
{
	/// <summary>
	/// Builds the connector a certificate request talks to its authority through: the authority
	/// argument is resolved step by step (handle, target, domain, end point, …) into a direct or
	/// remote connector that carries the given realm and requested name.
	/// </summary>
	internal class AuthorityConnectorFactory : AuthorityOperationBase
	{
		private object _authority;
		private AuthorityConnectorParameters _parameters;

		public AuthorityConnectorFactory(IExecutionContext ec, OperationJournalWriter journal = null) : base(ec, journal)
		{
		}

		/// <summary>
		/// The actor is the host a direct connector opens its authority session for.
		/// </summary>
		public AuthorityConnectorFactory WithActor(object argument)
		{
			SetActor(argument);
			return this;
		}

		public AuthorityConnectorFactory WithConnectorParameters(AuthorityConnectorParameters p)
		{
			_parameters = p;
			return this;
		}

		public AuthorityConnectorFactory WithAuthority(object argument)
		{
			_authority = argument;
			return this;
		}

		public IAuthorityConnector Execute()
		{
			// Without parameters the connector addresses the authority's default realm.
			return ValidateConnector(_authority, _parameters ?? new AuthorityConnectorParameters());
		}
	}
}
