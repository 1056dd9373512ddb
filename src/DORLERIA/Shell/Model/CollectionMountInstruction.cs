/*
 * Mounts a collection into the current collection manager for the "collection-mount" command.
 * Parse collects switches, repository names and the mount path into properties. When neither a
 * collection URI nor a mount path was given, ExecuteAsync mounts the workspace inventory.
 * Otherwise it fills whichever of the two is missing from the workspace's mount table, then
 * mounts. ExecuteMountCollection generates a random URI when none is known, checks whether the
 * URI's scheme needs a repository, and passes the collected flags to the manager's Mount call.
 */
using DORLERIA.FileSystems;
using DORLERIA.Collections;
using DORLERIA.Collections.Data;
using DORLERIA.Interfaces;
using DORLERIA.Repositories;
using DORLERIA.Shell.Abstract;
using DORLERIA.Shell.Attributes;
using DORLERIA.Shell.Data;
using Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;

namespace DORLERIA.Shell.Model
{
    [CommandName("collection-mount", "mount")]
    public class CollectionMountInstruction : InstructionModelAsync
    {
        public string CollectionURI { get; set; }

        public bool CreateIf { get; set; }

        public bool DisableAggregation { get; set; }

        public bool IsDefaultApplication { get; set; }

        public bool IsDefaultDocument { get; set; }

        public bool IsHidden { get; set; }

        public bool IsPersistent { get; set; }

        public bool IsReadOnly { get; set; }

        public bool IsBareMount { get; set; }

        public string MountPath { get; set; }

        public List<IRepositoryLocator> Repositories { get; }

        public string UserName { get; }

        public CollectionMountInstruction()
        {
            Repositories = new List<IRepositoryLocator>();
        }

        /// <summary>
        /// Parsing is a small state machine. Phase 0 reads switches and the collection URI. "-r"
        /// and "-f" move to phase 1 or 2, so the next token, whatever it looks like, is taken as a
        /// repository name or the mount path, and the phase returns to 0. A trailing "-r" or "-f"
        /// with nothing after it is silently ignored. "-a" sets default-application while "-a-"
        /// disables aggregation.
        /// </summary>
        public static CollectionMountInstruction Parse(IEnumerable<string> tokens)
        {
            int phase = 0;
            CollectionMountInstruction m = new CollectionMountInstruction();

            foreach (var t in tokens)
            {
                switch (phase)
                {
                    case 0:
                        switch (t)
                        {
                            case "-r":
                                phase = 1;
                                break;

                            case "-f":
                                phase = 2;
                                break;

                            case "-h":
                                m.IsHidden = true;
                                break;

                            case "-d":
                                m.IsDefaultDocument = true;
                                break;

                            case "-a":
                                m.IsDefaultApplication = true;
                                break;

                            case "-p":
                                m.IsPersistent = true;
                                break;

                            case "-c":
                                m.CreateIf = true;
                                break;

                            case "-w-":
                                m.IsReadOnly = true;
                                break;

                            case "-b":
                                m.IsBareMount = true;
                                break;

                            case "-a-":
                            case "--no-aggregation":
                                m.DisableAggregation = true;
                                break;

                            default:
                                // Any other token starting with "-" is rejected. A plain token
                                // becomes the collection URI, and a second one throws.
                                if (t.StartsWith("-"))
                                {
                                    throw new ArgumentException($"E4337-23: mount switch {t.Quote()} was not accepted.");
                                }

                                if (m.CollectionURI != null)
                                    throw new ArgumentException($"E4377-26: collection-uri can be specified only once.");

                                m.CollectionURI = t;
                                break;
                        }
                        break;

                    case 1:
                        // Each "-r" adds one repository, so the option can repeat. The name is
                        // resolved at parse time through RepositoryManager.Lookup.
                        m.Repositories.Add(RepositoryManager.Lookup(t));
                        phase = 0;
                        break;

                    case 2:
                        m.MountPath = t;
                        phase = 0;
                        break;
                }
            }

            return m;
        }

        public override async Task ExecuteAsync(IInstructionContext ic)
        {
            if (this.CollectionURI == null && this.MountPath == null)
            {
                // M4377-26: collection-uri and mount-path not given, mount the workspace inventory.

                await this.ExecuteMountInventory(ic);
            }
            else
            {
                // Only the missing value is looked up: a mount path alone yields the URI from the
                // mount table, and a URI alone yields the mount path. Either lookup can return
                // null. A missing mount path then fails in ExecuteMountCollection, and a missing
                // URI is generated there.
                if (this.CollectionURI == null && this.MountPath != null)
                {
                    this.CollectionURI = await this.TryLookupCollectionURIFromMM(ic, this.MountPath);
                }

                if (this.CollectionURI != null && this.MountPath == null)
                {
                    this.MountPath = await this.TryLookupMountPathFromMM(ic, this.CollectionURI);
                }

                await this.ExecuteMountCollection(ic);
            }
        }

        /// <summary>
        /// Mounts only if the workspace inventory is not yet available, so repeating the command
        /// does nothing more. A collection manager that is not a workspace throws.
        /// </summary>
        private async Task ExecuteMountInventory(IInstructionContext ic)
        {
            ICollectionManager cm = ic.Collections;

            // M4338-19: when collection-mount was done without collection-uri, then cm must be a workspace.

            if (cm is DORLERIAWorkspace workspace)
            {
                if (!workspace.IsInventoryAvailable)
                {
                    Trace(Verbose, $"M4377-26: mount workspace ...");

                    await workspace.Mount();
                }
            }
            else 
            {
                throw new ApplicationException($"E4520-01: workspace unavailable.");
            }
        }

        private async Task ExecuteMountCollection(IInstructionContext ic)
        {
            if (this.MountPath == null)
                throw new ArgumentException($"E4943-04: mount-path required.");

            // A null or blank URI is replaced by a generated one and stored back before the Uri is
            // built. new Uri throws for a string that is not an absolute URI.
            this.CollectionURI = this.CheckCollectionURI(this.CollectionURI);
            Uri colluri = new Uri(this.CollectionURI);
            IEnumerable<IRepositoryLocator> repositories = ic.GetRepositories(this.Repositories);

            // A generated "quasadex:collection:" URI has a scheme outside the exempt list. Without
            // any repository it therefore throws unless "-b" was given.
            if (!repositories.Any() && IsRepositoryRequired(colluri))
                throw new ApplicationException($"E4520-03: repository required for mounting collection {this.CollectionURI.Quote()}.");

            CollectionMountParameters mp = new CollectionMountParameters();

            mp.Repositories = repositories.Select(r => r.Location).ToList();
            mp.IsDefaultApplication = this.IsDefaultApplication;
            mp.IsDefaultDocument = this.IsDefaultDocument;
            mp.IsPersistent = this.IsPersistent;
            mp.IsReadOnly = this.IsReadOnly;
            mp.IsHidden = this.IsHidden;
            mp.MountPath = this.MountPath;
            mp.CreateIf = this.CreateIf;
            mp.DisableAggregation = this.DisableAggregation;

            // The connection string is copied only when the collection manager is a workspace.
            // Otherwise it keeps whatever a new CollectionMountParameters holds.
            if (ic.Collections is DORLERIAWorkspace workspace)
            {
                mp.ConnectionString = workspace.DefaultConnectionString;
            }

            Trace(Verbose, $"M4329-13: collection {this.CollectionURI.Quote()} mounting ...", mp.ToDebugString());

            ICollectionManagerEntry entry = await ic.Collections.Mount(this.CollectionURI, mp);
            IFileSystemProjector projector = entry.FS;

            Trace(Verbose, $"M4329-13: mount {entry.PresentationPath.ToRootedPath().Quote()}", this.CollectionURI, new { path = projector?.ToString(), hide = entry.IsHidden, pper = entry.IsPersistent }.ToDebugString());
        }

        /// <summary>
        /// Returns a mount manager only when the collection manager is a workspace whose inventory
        /// is available and which offers the service. In every other case it returns null, which
        /// turns the lookups below into misses rather than errors.
        /// </summary>
        private IMountManager TryGetMountManager(IInstructionContext ic)
        {
            if (ic.Collections is DORLERIAWorkspace workspace)
            {
                if (workspace.IsInventoryAvailable)
                {
                    if (workspace.TryGetService(out IMountManager mountmanager))
                    {
                        return mountmanager;
                    }
                }
            }

            return null;
        }

        private async Task<string> TryLookupCollectionURIFromMM(IInstructionContext ic, string mountpath)
        {
            string result = null;

            MountTableRecord record = await this.TryLookupMountTableRecord(ic, new MountTableQuery() { MountPath = mountpath });

            if (record != null)
            {
                result = record.CollectionURI;
            }

            return result;
        }

        /// <summary>
        /// When several records match, a warning is issued and the first is used, so the outcome
        /// follows the order ReadMountRecords returns.
        /// </summary>
        private async Task<MountTableRecord> TryLookupMountTableRecord(IInstructionContext ic, MountTableQuery query)
        {
            MountTableRecord result = null;
            IMountManager mountmanager = this.TryGetMountManager(ic);

            if (mountmanager != null)
            {
                MountTableRecord[] mountrecords = await mountmanager.ReadMountRecords(query);

                if (mountrecords.Length != 0)
                {
                    if (1 < mountrecords.Length)
                        Warning(true, $"W4940-06: multiple mount records found for query:", query.ToDebugString());

                    result = mountrecords.First();
                }
            }

            return result;
        }

        private async Task<string> TryLookupMountPathFromMM(IInstructionContext ic, string colluri)
        {
            string result = null;

            MountTableRecord record = await this.TryLookupMountTableRecord(ic, new MountTableQuery() { CollectionURI = colluri });

            if (record != null)
            {
                result = record.MountPath;
            }

            return result;
        }

        /// <summary>
        /// A null or whitespace argument is replaced by the prefix plus 20 random bytes (160 bits)
        /// encoded with ToBase32. Any other value is returned unchanged.
        /// </summary>
        private string CheckCollectionURI(string argument)
        {
            string result;

            if (string.IsNullOrWhiteSpace(argument))
            {
                byte[] rnd = new byte[20];

                RandomNumberGenerator.Create().GetBytes(rnd);

                result = $"quasadex:collection:" + rnd.ToBase32();
            }
            else
            {
                result = argument;
            }

            return result;
        }

        /// <summary>
        /// The schemes file, http, https, res4476, resource and project never need a repository.
        /// Any other scheme needs one unless the mount is bare ("-b").
        /// </summary>
        private bool IsRepositoryRequired(Uri colluri)
        {
            bool result;

            switch (colluri.Scheme)
            {
                case "file":

                case "http":
                case "https":

                case "res4476":
                case "resource":

                case "project":
                    result = false;
                    break;

                default:
                    result = !this.IsBareMount;
                    break;
            }

            return result;
        }
    }
}
