/*
 * Declares parsing an input string into a string-to-string dictionary.
 */
using System;
using System.Collections.Generic;

namespace QUASADEX.Interfaces.Factory
{
    [Common.ObjectFactoryAttribute]
    public interface IWebFormContentParser
    {
        Dictionary<String, String> ParseDictionary(String input);
    }
}
