/*
 * Implements the repository-listing command. It reads repository states from the context's
 * repository monitor, filters them and stores them in Results for printing, or prints the
 * repository preferences when -u is given. Before the listing, advertised repositories can be
 * enlisted with the monitor, either from named advertisement groups or from a
 * RepositoryAdCollector. Parse only fills switches and filters; all monitor access happens in
 * ExecuteAsync.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DORLERIA.Repositories;
using DORLERIA.Repositories.Data;
using DORLERIA.Shell;
using DORLERIA.Shell.Attributes;
using DORLERIA.Shell.Abstract;
using Security.Context;
using Common;

namespace DORLERIA.Shell.Model
{
    /// <summary>
    /// Repository listing instruction model.
    /// </summary>
    [CommandName("repository-listing", "lr", "repository-list")]
    public class RepositoryListingInstruction : InstructionModelAsync
    {
        public string ActorUserName { get; set; }

        /// <summary>
        /// Built up by the -fw, -fh and -fs switches; null means no filtering.
        /// </summary>
        public RepositoryFiltering.RepositoryFilterMethod Filter { get; set; }

        public List<string> IncludeAdvertisementGroups { get; }

        public bool IncludeAll { get; set; }

        public bool IncludeStatus { get; set; }

        public bool IncludeAdvertisements { get; set; }

        public bool ShowManifest { get; set; }

        public bool ShowAll { get; set; }

        public bool ShowPreferences { get; set; }

        /// <summary>
        /// Filled by both -r values and bare tokens, which are handled identically.
        /// </summary>
        public List<IRepositoryLocator> Repositories { get; }

        /// <summary>
        /// Result of the latest execution.
        /// </summary>
        public RepositoryMonitorStatus[] Results { get; private set; }

        public RepositoryListingInstruction() : base()
        {
            this.Repositories = new List<IRepositoryLocator>();
            IncludeAdvertisementGroups = new List<string>();
        }

        /// <summary>
        ///  repository-listing|lr|repository-list
        ///
        ///	[-a actor] [-fw] [-fh] [-fs service] [-p] [-r repository] [-s] [-l] [-u] [-x|-*] [-v]
        /// </summary>
        public static RepositoryListingInstruction Parse(IEnumerable<string> tokens)
        {
            // State 1 reads switches and bare repository tokens, and states 2, 3 and 4 consume the
            // value after -a, -r and -fs before returning to 1.
            int state = 1;
            var model = new RepositoryListingInstruction();

            foreach (var token in tokens)
            {
                switch (state)
                {
                case 1:
                    if (token.StartsWith("-"))
                    {
                        switch (token)
                        {
                        case "-a":
                            state = 2;
                            break;

                        case "-fw":
                            // Each filter switch passes in the current Filter, so switches given
                            // in sequence build on the earlier filter instead of replacing it.
                            model.Filter = RepositoryFiltering.BuildRepositoryFilter("Writable", "", model.Filter);
                            break;

                        case "-fh":
                            model.Filter = RepositoryFiltering.BuildRepositoryFilter("ServicesAll", "cube/home-5028", model.Filter);
                            break;

                        case "-fs":
                            state = 4;
                            break;

                        case "-p":
                            model.ShowManifest = true;
                            break;

                        case "-r":
                            state = 3;
                            break;

                        case "-s":
                            model.IncludeStatus = true;
                            break;

                        case "-l":
                            model.IncludeAdvertisements = true;
                            break;

                        case "-u":
                            model.ShowPreferences = true;
                            break;


                        case "-x":
                        case "-*":
                            model.ShowAll = true;
                            break;

                        default:
                            throw new ArgumentException("E4503-04: repository listing switch " + token.Quote() + " was not accepted.");
                        }
                    }
                    else
                    {
                        model.Repositories.Add(RepositoryManager.Lookup(token));
                    }

                    break;

                case 2:
                    model.ActorUserName = token;
                    state = 1;
                    break;

                case 3:
                    model.Repositories.Add(RepositoryManager.Lookup(token));
                    state = 1;
                    break;

                case 4:
                    model.Filter = RepositoryFiltering.BuildRepositoryFilter("ServicesAll", token, model.Filter);
                    state = 1;
                    break;
                }
            }

            return model;
        }

        /// <summary>
		/// Lists the monitored repositories, or the repository
        /// preferences when requested.
		/// </summary>
        public override async Task ExecuteAsync(IInstructionContext ic)
        {
            var monitor = ic.Collections.Repositories;

            // Advertised repositories are enlisted before the monitor is read, so they can appear
            // in this same listing.
            if(IncludeAdvertisementGroups.Any())
            {
                monitor.Enlist(EvaluateAdvertisementGroups(IncludeAdvertisementGroups));
            }

            if(IncludeAdvertisements) await GetAdvertisements(monitor);

            var actor = ic.GetSecurity(this.ActorUserName, required:false);

            if(ShowPreferences)
            {
                var rm = ic.Collections.TryGetService<IRepositoryPreferences>();

                if(rm!=null)
                {
                    // A null query is passed, and the settings are printed only when the context
                    // wants output.
                    var settings = await rm.GetSettings((RepositoryQuery)null);

                    if(ic.WantsOutput) ic.PrintRepositorySettings(settings);
                }
                else
                {
                    throw new NotSupportedException("E4981-07: repository-preferences manager not available.");
                }
            }
            else
            {
                var queryp = new RepositoryMonitorQueryParameters();

                // ShowAll removes the per-user restriction and also includes disabled monitors;
                // without it, listing is limited to the actor's user name, or unrestricted when
                // there is no actor.
                queryp.ForUserName = ShowAll ? null : actor?.UserName;
                queryp.IncludeDisabled = ShowAll;

                // The location filter is set only when repositories were named, so an empty list
                // lists every monitored repository.
                if (Repositories.Any()) queryp.LocationFilter = r => this.Repositories.Contains(r);

                var allresults = await monitor.ReadMonitors(queryp);
                // Without a filter every status passes, so Results then equals the monitor's full
                // answer.
                var filtermethod = Filter ?? ((RepositoryMonitorStatus _) => true);

                this.Results = allresults
                                .Where(r => filtermethod(r))
                                .ToArray();


                if(ic.WantsOutput) ic.PrintRepositoryStatus(this.Results, ShowManifest);
            }

            return;
        }

        IRepositoryLocator[] LookupLocators(RepositoryAdCollection c)
        {
            // Each advertised URI is resolved to a locator through RepositoryManager.Lookup.
            return c.Results.Select(r => r.RepositoryURI).Select(u => RepositoryManager.Lookup(u)).ToArray();
        }

        async Task GetAdvertisements(IRepositoryMonitor monitor)
        {
            var adc = new RepositoryAdCollector();
            var adcol = await adc.GetAdvertisements();

            monitor.Enlist(this.LookupLocators(adcol));

            return;
        }

        /// <summary>
        /// A lazy iterator: the lookups and warnings happen only when Enlist enumerates the result.
        /// Both "default" and the full built-in group name yield the same two built-in locators,
        /// and any other group only produces a warning.
        /// </summary>
        IEnumerable<IRepositoryLocator> EvaluateAdvertisementGroups(IEnumerable<string> groups)
        {
            foreach(var group in groups)
            {
                if(group=="quasadex:built-in:AdvertisementGroup:default" || group == "default")
                {
                    yield return RepositoryManager.Lookup("https://ads-one.repository.example:10019");
                    yield return RepositoryManager.Lookup("https://ads-two.repository.example:10023");
                }
                else
                {
                    Warning(true, "W4702-10: advertisement group "+group.Quote()+" was not supported.");
                }
            }
        }
    }
}
