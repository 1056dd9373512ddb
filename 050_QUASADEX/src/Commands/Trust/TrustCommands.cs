using QUASADEX.Attributes;
using QUASADEX.Common;
using QUASADEX.Data.Keys;

namespace QUASADEX.Commands.Trust;

public abstract class TrustCommand
{
}

public class TrustGetCommand : TrustCommand
{
	public object Argument;
}
