/*
 * Abstract base for trust commands, with a get command that carries one untyped Argument.
 */
using QUASADEX.Attributes;

namespace QUASADEX.Commands.Trust;

public abstract class TrustCommand
{
}

public class TrustGetCommand : TrustCommand
{
	public object Argument;
}
