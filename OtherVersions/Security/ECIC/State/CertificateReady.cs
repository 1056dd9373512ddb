/*
 * Declares an abstract base for ready certificate states; its protected constructor means only
 * derived states, such as the validated state, are created.
 */
using Serialization;
using Security;
using Security.Interfaces;
using Security.Interfaces.Certificates;
using Security.Extensions;
using Security.Serialization;
using Security.ECIC.Elements;
using Common;

namespace Security.ECIC.State
{
	internal abstract class CertificateReady : CertificateState
    {
		protected CertificateReady()
		{
		}
	}
}
