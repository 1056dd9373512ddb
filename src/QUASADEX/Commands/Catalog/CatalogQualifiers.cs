/*
 * Two qualifier kinds: composite ones yield a sequence of element qualifiers, simple ones a single
 * string value.
 */
using System.Collections.Generic;

namespace QUASADEX.Commands.Catalog
{

public interface ICompositeQualifier : IQualifier
{
    IEnumerable<IQualifier> GetElements();
}

public interface ISimpleQualifier : IQualifier
{
    string GetValue();
}
}
