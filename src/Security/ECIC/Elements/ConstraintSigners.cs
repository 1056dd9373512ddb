using Serialization;
using Security.ECIC;

namespace Security.ECIC.Elements
{
    /// <summary>
    /// Enum, specifying who on a constraint must sign it. This may be the issuer,
    /// the acceptor or both. Although both may be specified, at least the issuer
    /// must sign the constraint
    /// </summary>
    public enum ConstraintSigners
    {
		None,
        Issuer,
        Acceptor,
        Both
    }
}
