using System.Collections.Generic;
using QUASADEX.Commands.Mail;
using QUASADEX.Commands.Identity;

using Common;

namespace  QUASADEX.Commands.Security
{
    /// <summary>
    /// Represents an operation of requesting an authority to sign other identities of one  
    /// identity.
    /// </summary>
    [SyntaxSpecification(@"
        Trust = IFreshnessStereoType . AddStatus($) .
        ;

        IdentitySpecifier . Subject = $ .
        {
            AS IdentitySpecifier . Signer = $ .
        |
            TRUST Trust { ',' Trust }
        |
            ON CatalogSpecifier . Storage = $ .
        }
    ")]
    public class AuthorityFreshnessSignCommand : AuthorityCommand, ICommandWithResult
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
        /// Explicit storage location for the signed result. If not present, defaults to
        /// the active or default storage
        /// </summary>
        public object Storage;

        /// <summary>
        /// Optional duration of the signature
        /// </summary>
        public long Duration;

        /// <summary>
        /// Status to sign on the identity
        /// </summary>
		public List<object> Status = new List<object>();

		/// <summary>
		/// Adds a trust to the status list
		/// </summary>
		/// <param name="stype">Stereotype to sign</param>
		private void AddStatus(StereoType stype)
		{
			// The syntax accepts IFreshnessStereoType, but only a StereoType can be passed in
			// here.
			Status.Add(stype);
		}
	}

}
