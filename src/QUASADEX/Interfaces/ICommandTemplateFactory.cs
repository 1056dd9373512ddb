/*
 * Contract for looking up command templates by use-case name, either as one raw string or as a
 * sequence translated through a caller-supplied string-to-string function.
 */
using System;
using System.Collections.Generic;


namespace QUASADEX.Interfaces
{
    public interface ICommandTemplateFactory
    {
        #region Members

        ICommandTemplateReplacer Replacer { get; }

        string QueryTemplates(string usecase);

        /// <summary>
        /// The replacer callback maps one string to another, and the result is a sequence rather
        /// than a single string.
        /// </summary>
        IEnumerable<string>
        TranslateTemplates(string usecase, Func<string, string> replacer);

        #endregion
    }
}
