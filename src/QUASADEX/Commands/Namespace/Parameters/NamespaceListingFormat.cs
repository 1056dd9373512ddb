/*
 * Namespace listing formats 0 to 5 with lowercase names; generic is the zero default.
 */
using Common;

namespace QUASADEX.Commands.Namespace.Parameters
{

[PersistedEnumValues]
public enum NamespaceListingFormat
{
    generic    = 0,
    workspace  = 1,
    changeset  = 2,
    filesonly  = 3,
    thumbnail  = 4,
    descriptor = 5
}
}
