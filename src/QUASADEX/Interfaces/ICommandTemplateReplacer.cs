/*
 * Contract that takes an XML element and a string-to-string function and returns the element's
 * text with its placeholders replaced.
 */
using System;
using System.Xml;

using Common;


namespace QUASADEX.Interfaces
{
    [ObjectFactory]
    public interface ICommandTemplateReplacer
    {
        #region Members

        string ReplacePlaceholders(XmlElement e, Func<string, string> replacer);

        #endregion
    }
}
