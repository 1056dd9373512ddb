/*
 * Empty marker type placing macOS under the Unix operating system identifier.
 */
using Common;

namespace QUASADEX.Commands.Platform.OperatingSystems
{
	public class MacOSXOperatingSystem : UnixOperatingSystem
	{
	}
}
