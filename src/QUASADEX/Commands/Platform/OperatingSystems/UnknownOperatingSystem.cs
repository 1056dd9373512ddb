/*
 * Empty operating system identifier with no members of its own.
 */
using Common;

namespace QUASADEX.Commands.Platform.OperatingSystems
{
	public class UnknownOperatingSystem : OperatingSystemIdentifier
	{
	}
}
