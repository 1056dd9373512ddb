using System;

using Common;

using QUASADEX.Commands;
using QUASADEX.Commands.Storage.Locators;

namespace QUASADEX.Interfaces.Converter
{
    /// <summary>
    /// The IStreamLocatorConverter interface is used to convert between strings and StreamLocators.
    /// </summary>
    [Common.ObjectFactoryAttribute]
    public interface IStreamLocatorConverter
    {
        StreamLocator Parse(string source);

        String UnParse(StreamLocator locator);

        /// <summary>
        /// Returns a locator that no longer depends on dynamic values.
        /// </summary>
        StreamLocator MakeStatic(StreamLocator locator);

        String ToDebugString(StreamLocator locator);
    }
}
