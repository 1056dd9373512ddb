/*
 * Declares turning a pattern argument into a predicate over string-array paths.
 */
using System;

using Common;

namespace QUASADEX.Interfaces.Converter
{
    [Common.ObjectFactoryAttribute]
    public interface IPathConverter
    {
        Func<string[], bool> ConvertPatternToPathFilter(object argument);
    }
}
