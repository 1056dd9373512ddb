/*
 * Empty marker stereotype returned by GetKind of the ECAP authentication handle.
 */
using QUASADEX.Extensions;
using QUASADEX.Interfaces.Factory;

namespace QUASADEX.Security.Authentication
{
	class ECAPAuthenticationStereoType : StereoType { }
}
