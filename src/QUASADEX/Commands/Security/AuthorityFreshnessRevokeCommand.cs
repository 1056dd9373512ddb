using System.Collections.Generic;
using System.Linq;
using QUASADEX.Commands.Mail;
using QUASADEX.Commands.Identity;

using Common;

namespace  QUASADEX.Commands.Security
{
    /// <summary>
    /// Represents an operation of requesting an authority to revoke signing trust of one  
    /// identity, on other identities.
    /// </summary>
    [SyntaxSpecification(@"

        Trust = StereoType . AddStatus($) . ;

        IdentitySpecifier . Subject = $ .
        {
            AS IdentitySpecifier . Signer = $ .
        |
            TRUST Trust { ',' Trust }
        |
            ON CatalogSpecifier . Storage = $ .
        }
    ")]
    public class AuthorityFreshnessRevokeCommand : AuthorityCommand, ICommandWithResult
	{

        /// <summary>
        /// The target subject
        /// </summary>
		public object Subject;

        /// <summary>
        /// Explicit signer for the operation (must be an owner of the identity)
        /// </summary>
		public object Signer;

        /// <summary>
        /// Explicit storage location for the revocation. If not present, defaults to
        /// the active or default storage
        /// </summary>
        public object Storage;

        /// <summary>
        /// Status to revoke from the identity
        /// </summary>
		public List<object> Status = new List<object>();

		/// <summary>
		/// Adds a trust to the status revocation list
		/// </summary>
		/// <param name="stype">Stereotype to revoke</param>
		private void AddStatus(StereoType stype)
		{
			// Stereotypes are kept in the order parsed and duplicates are not removed.
			Status.Add(stype);
		}
	}

}
