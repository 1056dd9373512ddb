/*
 * Describes setting and clearing trace flags; AddFlag sorts each name into one of two lists by its
 * first argument. Bare or SET names go to FlagsToAdd and CLEAR names to FlagsToClear, while the
 * listing command carries no data.
 */
using System.Collections.Generic;
using QUASADEX.Attributes;

using Common;

namespace QUASADEX.Commands.Logging
{
    [SyntaxSpecification(@"

        Add = general-string . AddFlag(1, $) . ;

        Clear = general-string . AddFlag(0, $) . ;

        {
            Add { ',' Add }
        |
            SET Add { ',' Add }
        |
            CLEAR Clear { ',' Clear }
        }
    ")]
    public class TraceFlagsControlCommand : DiagnosticCommand
    {
        /// <summary>
        /// The grammar passes 1 to add and 0 to clear; the lists are not deduplicated, so a name
        /// written in both clauses appears in each list.
        /// </summary>
        void AddFlag(bool set, string flag)
        {
            if(set)
                this.FlagsToAdd.Add(flag);
            else
                this.FlagsToClear.Add(flag);
        }

        public List<string> FlagsToAdd = new List<string>();
        public List<string> FlagsToClear = new List<string>();
    }

    [SyntaxSpecification]
    public class TraceFlagsListCommand : DiagnosticCommand
    {
    }
}
