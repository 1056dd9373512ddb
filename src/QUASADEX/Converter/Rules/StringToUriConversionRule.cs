/*
 * Parses a string into a Uri, relative or absolute.
 */
using System;
using QUASADEX.Exceptions;
using QUASADEX.Extensions;
using QUASADEX.Interfaces;
using QUASADEX.RuntimeTypes;
using Common;

namespace QUASADEX.Converter.Rules
{
    public class StringToUriConversionRule : ARConversionRule<string, Uri>
    {
        protected override Uri OnApplyAR(IExecutionContext ec, string argument)
        {
            // A file URI ending in a colon gets a trailing slash first, so "file:C:" becomes
            // "file:C:/"; a string Uri.TryCreate rejects throws UriParsingException.
            if (argument.StartsWith("file:") && argument.EndsWith(":"))
            {
                argument += "/";
            }

            if (!Uri.TryCreate(argument, UriKind.RelativeOrAbsolute, out Uri uri))
            {
                throw new UriParsingException("E2513-05: unable to convert " + argument + " to URI.");
            }

            return uri;
        }       
    }
}
