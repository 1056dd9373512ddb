/*
 * Coerces an argument to System.Version. Version values pass through, strings are parsed, and null
 * returns null only when optional is true. The loop sends a parsed string round again so it leaves
 * through the Version branch.
 */
using System;

namespace QUASADEX.Converter
{
    public class VersionConverter
    {
        public Version ConvertToVersion(object argument, bool optional = false)
        {
            while (true)
            {
                if (argument is Version)
                {
                    return (Version)argument;
                }
                else if (argument is string)
                {
                    // Version.Parse throws on malformed text. For example, "1.2.3" becomes Version
                    // 1.2.3, but "1" fails because at least major and minor are required.
                    argument = Version.Parse((string)argument);
                }
                else if (argument == null)
                {
                    if (optional)
                    {
                        return null;
                    }
                    else
                    {
                        throw new Exceptions.ControllerArgumentException(this, "version argument is not optional.");
                    }
                }
                else
                {
                    // Any other type, numbers included, is rejected rather than converted.
                    throw new Exceptions.ControllerConversionException(this, argument, typeof(Version));
                }
            }
        }
    }
}
