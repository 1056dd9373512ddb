/*
 * Attribute that lists the command names, aliases included, under which the shell registers an
 * instruction class.
 */
using System;

namespace DORLERIA.Shell.Attributes
{
    [AttributeUsage(AttributeTargets.Class)]
    public class CommandNameAttribute : Attribute
    {
        public string[] Names { get; }

        public CommandNameAttribute(params string[] names)
        {
            Names = names;
        }
    }
}
