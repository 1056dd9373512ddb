/*
 * Parses the recall command into a single path and an optional user name, then recalls the
 * publication recorded in that path's manifest. Parse fills Path from the tokens. ExecuteAsync
 * resolves the security context and loads the manifest entry for the path. It then queries the
 * publisher for that manifest's publications, passes the results to the publisher's Recall and
 * prints how many records came back.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DORLERIA.Shell.Attributes;
using Common;
using DORLERIA.Shell.Abstract;
using Security.Context;
using DORLERIA.Publications;
using DORLERIA.Publications.Data;
using DORLERIA.Manifest;
using DORLERIA.Security;

namespace DORLERIA.Shell.Model
{
    [CommandName("recall")]
    public class PublicationRecallInstruction : InstructionModelAsync
    {
        public PathSpecModel Path { get; set; }

        public string UserName { get; set; }

        /// <summary>
        /// The counter i stays 1, so every token goes through the same checks. Any token starting
        /// with a dash throws, the first other token becomes Path, and any later one throws, so
        /// "recall a b" fails with E5107-20.
        /// </summary>
        public static PublicationRecallInstruction Parse(IEnumerable<string> tokens)
        {
            var i = 1;
            PublicationRecallInstruction rc = new PublicationRecallInstruction();
            foreach (var argument in tokens)
            {
                if (1 == i)
                {
                    if (argument.StartsWith("-"))
                    {
                        throw new ArgumentException("E4520-09: option " + argument.Quote() + " was not supported.");
                    }
                    if (rc.Path == null)
                    {
                        rc.Path = new PathSpecModel(argument, false);
                    }
                    else
                    {
                        throw new ArgumentException("E5107-20: only one path argument.");
                    }
                }
            }
            return rc;
        }

        public override async Task ExecuteAsync(IInstructionContext ic)
        {
            ISecurityContext security = ic.GetSecurity(this.UserName, false);
            // The actor and path are checked before the manifest lookup, so the lookup never runs
            // with a null Path.
            this.Check(security != null, "E5107-21: actor required.");
            this.Check(this.Path != null, "E5107-22: path argument required.");
            IManifestEntry mentry = await ic.Collections.ManifestCache.GetEntry(this.Path.Segments);
            IPublicationManifest manifest = mentry.Manifest;
            this.Check(manifest != null, "E5107-15: manifest unavailable.");
            this.Check(manifest.PublicationIdentifier != null, "E5107-16: no publication-identifier.");
            ManifestPublicationSource publicationSource = new ManifestPublicationSource(manifest, security);
            // The query is built only from the manifest and the security context, with resolver
            // and actor passed as null.
            PublicationResult[] queryResult = await DORLERIAPublisher.Query(publicationSource, resolver: null, actor: null);
            PublicationResultCollection prc = await DORLERIAPublisher.Recall(queryResult, security);
            if (this.Verbose) LogMessageExtensions.WithFormattedData(LogMessageExtensions.WithFormattedData(Log.CreateDebug().WithHeader("M5107-18: publication recall instruction:"), queryResult), prc).Submit();
            // If Results is null, the null-conditional yields null and the count prints as an
            // empty string.
            ic.Print("U5107-19: publication recalled " + prc.Results?.Count + " record(s).");
        }
    }


}
