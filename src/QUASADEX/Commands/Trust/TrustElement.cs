/*
 * Empty base type for the trust element syntax classes.
 */
using QUASADEX.Attributes;

namespace QUASADEX.Commands.Trust;

public abstract class TrustElement
{
}
