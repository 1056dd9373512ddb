using QUASADEX.Commands.Server;
using Common;

namespace Communication.Server.OAUTH.Commands
{
    /// <summary>
    /// Provides a specification for contracting a single OAuth
	/// client profile to service a OAuthConfiguration binding request.
	/// </summary>
	/// <remarks>
	/// Specifies as a SessionServiceSpecifier as the service binding here
	/// is special in that it will not be subsequently reiterated and must
	/// present fully initialised.
	/// </remarks>
    [SyntaxSpecification(@"
        OAuthProfileDescriptor . Descriptor = $ . 
    ")]
    public class OAuthServiceBindingSpecifier : ServerSessionServiceSpecifier
    {
        /// <summary>
        /// The whole profile is bound at once here, because the binding is not revisited later and
        /// must be complete when it is created.
        /// </summary>
        public OAuthProfileDescriptor Descriptor;
    }
}
