/*
 * Reports publication status for paths and publication identifiers given on the command line.
 * Parse sorts each token: those accepted by PublicationOperations.IsValidPublicationIdentifier go
 * to PublicationIdentifiers, and the rest become path specs. ExecuteAsync first prints the
 * publications listed in each path's manifest, in the order the paths were given. Then, only if
 * any identifiers were parsed, it looks each one up through the publication manager service.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DORLERIA.Shell.Model;
using Common;
using DORLERIA.Shell.Attributes;
using DORLERIA.Shell.Abstract;
using DORLERIA.Publications;
using DORLERIA.Publications.Data;
using Common.Collections;

namespace DORLERIA.Shell.Model
{
    [CommandName("publication-status", "ps")]
    internal class PublicationStatusInstruction : InstructionModelAsync
    {
        public List<PathSpecModel> PathList { get; }

        public Common.Collections.OrderedSet<string> PublicationIdentifiers { get; }

        public PublicationStatusInstruction()
        {
            this.PathList = new List<PathSpecModel>();
            this.PublicationIdentifiers = new Common.Collections.OrderedSet<string>();
        }

        /// <summary>
        /// Because i is never changed, every token is checked. A token starting with a dash throws
        /// before it is classified, and every other token lands in exactly one of the two
        /// collections.
        /// </summary>
        public static PublicationStatusInstruction Parse(IEnumerable<string> tokens)
        {
            var i = 1;
            PublicationStatusInstruction i_model = new PublicationStatusInstruction();

            foreach (string argument in tokens)
            {
                if (1 == i)
                {
                    if (argument.StartsWith("-"))
                    {
                        throw new ArgumentException("E4520-09: option " + argument.Quote() + " was not supported.");
                    }
                    if (PublicationOperations.IsValidPublicationIdentifier(argument))
                    {
                        i_model.PublicationIdentifiers.Add(argument);
                    }
                    else
                    {
                        i_model.PathList.Add(new PathSpecModel(argument, false));
                    }
                }
            }
            return i_model;
        }

        public async override Task ExecuteAsync(IInstructionContext ic)
        {
            foreach (PathSpecModel pathspec in this.PathList)
            {
                var mentry = await ic.Collections.ManifestCache.GetEntry(pathspec.Segments);
                var manifest = mentry.Manifest;
                // A missing manifest only prints a warning, and the loop moves on to the next
                // path, so one unavailable path does not stop the others.
                if (manifest != null)
                {
                    var prlist = manifest.Publications;
                    // A null publication list prints nothing, and only an empty list gets the
                    // no-publications message.
                    if (prlist != null)
                    {
                        if (prlist.Any())
                        {
                            ic.PrintPublicationResults(prlist);
                        }
                        else
                        {
                            ic.Print("M4523-10: no publications.");
                        }
                    }
                }
                else
                {
                    ic.Print("W4523-11: manifest unavailable.");
                }
            }
            if (this.PublicationIdentifiers.Any())
            {
                await this.SearchPublicationManager(ic);
            }
        }

        /// <summary>
        /// Fetches the publication manager once, then searches the identifiers one at a time,
        /// awaiting each search before starting the next. A null result prints a not-found warning
        /// and the loop continues with the remaining identifiers.
        /// </summary>
        private async Task SearchPublicationManager(IInstructionContext ic)
        {
            IPublicationManager pubman;
            ic.Collections.GetService<IPublicationManager>(out pubman);
            foreach (var pubid in this.PublicationIdentifiers)
            {
                var psr = await pubman.Search(pubid);
                if (psr == null)
                    ic.Print($"W5105-02: publication {pubid.Quote()} was not found.");
                else
                    ic.PrintPublicationRecord(psr);
            }
        }
    }
}
