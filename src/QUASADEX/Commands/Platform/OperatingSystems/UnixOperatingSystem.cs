/*
 * Empty marker type for the Unix family of operating system identifiers.
 */
using Common;

namespace QUASADEX.Commands.Platform.OperatingSystems
{
	public class UnixOperatingSystem : OperatingSystemIdentifier
	{
	}
}
