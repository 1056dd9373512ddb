using System;

namespace QUASADEX.Attributes.HTML
{
    /// <summary>
    /// Makes the cell a link that runs the command text under the scheme; #URI in the command
    /// stands for the URI of the row.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class HtmlActionLinkAttribute : Attribute
    {
        public string Scheme { get; }

        public string Command { get; }

        public HtmlActionLinkAttribute(string scheme, string command)
        {
            Scheme = scheme;
            Command = command;
        }
    }
}
