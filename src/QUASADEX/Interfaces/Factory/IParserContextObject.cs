/*
 * Declares a single method that hands the object a cache typed as Object.
 */
using System;

namespace QUASADEX.Interfaces.Factory
{
    [Common.ObjectFactory]
    public interface IParserContextObject
    {
        void SetCache(Object cache);
    }
}
