/*
 * Declares an internal certificate state for name-trust validation, with no members of its own.
 */
using Common;
using Serialization;
using Security.Interfaces.Certificates;

namespace Security.ECIC.State
{
	internal class ValidateNameTrust : CertificateState
    {
        public ValidateNameTrust()
		{
		}
	}
}
