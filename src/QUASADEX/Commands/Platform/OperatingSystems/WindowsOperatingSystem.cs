/*
 * Empty marker types for Windows, with Windows NT as a subtype.
 */
using Common;

namespace QUASADEX.Commands.Platform.OperatingSystems
{
	public class WindowsOperatingSystem : OperatingSystemIdentifier
	{
	}

	public class WindowsNTOperatingSystem : WindowsOperatingSystem
	{
	}
}
