using QUASADEX.Extensions;
using QUASADEX.Interfaces.Factory;
using QUASADEX.Commands.Context;
using QUASADEX.Commands.Identifier;

namespace QUASADEX.Security.Authentication
{
	/// <summary>
	/// Kind marker returned by ECAP authentication handles.
	/// </summary>
	class ECAPAuthenticationStereoType : StereoType { }
}
