/*
 * Turns the tokens of a "publish" command into a PublishInstruction, then runs it against the
 * instruction context. Parse is a small state machine that fills the public properties.
 * ExecuteAsync resolves the author, infers a working directory and collection URI, builds a
 * DORLERIAManifestBuilder, and binds repositories that must be writable. It then recalls, queries
 * or publishes the manifest; after a publish it registers at any catalog repositories and saves
 * the manifest. CollectionURI and CollectionURIOrigin are shared state that several steps feed
 * through SetCollectionURI, where the first value set wins, so the order of those steps decides
 * which source is used.
 */
using DORLERIA.Changes;
using DORLERIA.Exceptions;
using DORLERIA.Extensions;
using DORLERIA.Manifest;
using DORLERIA.Manifest.Builder;
using DORLERIA.Publications;
using DORLERIA.Publications.Data;
using DORLERIA.Repositories;
using DORLERIA.Repositories.Data;
using DORLERIA.Security;
using DORLERIA.Shell.Abstract;
using DORLERIA.Shell.Attributes;
using Common;
using Common.Collections;
using DRATAVEL;
using DRATAVEL.Data;
using Security.Context;
using Serialization.S4450;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace DORLERIA.Shell.Model
{
    [CommandName("publish")]
    public class PublishInstruction : InstructionModelAsync
    {
        public PublicationACL AccessControl { get; set; }
        public string Action { get; set; }
        public string Author { get; set; }
        public ISecurityContext AttachmentSigner { get; set; }
        public string CollectionURI { get; set; }
        /// <summary>
        /// Set only by SetCollectionURI; it records which source supplied CollectionURI, such as
        /// "existing-mount" or "implicit-conversation", and is quoted in the clash warning.
        /// </summary>
        public string CollectionURIOrigin { get; private set; }
        public string Description { get; set; }
        public string Discriminator { get; set; }
        public string DisplayName { get; set; }
        public bool EnableComments { get; set; }
        public List<string> IncludeFiles { get; set; }
        public List<string> Keywords { get; set; }
        public ManifestKind Kind { get; set; }
        public string LogoURI { get; set; }
        public string MainContentURI { get; set; }
        public PathSpecModel ManifestFile { get; set; }
        /// <summary>
        /// Assigned only at the end of a plain publish; conceal and query leave it unchanged.
        /// </summary>
        public IPublicationManifest ManifestPublished { get; private set; }
        public string MessageIntent { get; set; }
        /// <summary>
        /// Copied to the builder only for the Publisher kind; Parse never sets it.
        /// </summary>
        public string NetworkLocations { get; set; }
       
        /// <summary>
        /// ExecuteAsync adds the author here as OWNER when the author is not already listed.
        /// </summary>
        public SharingGroup Participants { get; }
        public string PublicationIdentifier { get; set; }
        /// <summary>
        /// Parse sets this only for "-tz", to the current UTC time; otherwise it keeps its default
        /// value when handed to the builder.
        /// </summary>
        public DateTime PublicationDate { get; set; }
        public List<PublicationReference> References { get; set; }
        /// <summary>
        /// Repositories to register the publication at after publishing; they are filled by "-rz",
        /// WithPublishers and WithRepository with forcatalog set.
        /// </summary>
        public OrderedSet<IRepositoryLocator> CatalogRepositories { get; }
        /// <summary>
        /// Publish targets; when this set is empty, GetRepositories falls back to the context's
        /// default repository.
        /// </summary>
        public OrderedSet<IRepositoryLocator> Repositories { get; }
        public string RevenueAccountURI { get; set; }
        public List<ServiceDescriptor> Services { get; set; }
        public string Version { get; set; }
        public PathSpecModel WorkingDirectory { get; set; }

        //-------------------------------------------------------------------------------
        public PublishInstruction()
        {
            // These four are created up front because Parse and ExecuteAsync write to them without
            // null checks; IncludeFiles, Keywords, Services and AccessControl stay null until
            // first used.
            Participants = new SharingGroup();
            References = new List<PublicationReference>();
            CatalogRepositories = new OrderedSet<IRepositoryLocator>();
            Repositories = new OrderedSet<IRepositoryLocator>();
        }

        //-------------------------------------------------------------------------------
        public PublishInstruction WithRepository(IRepositoryLocator repository, bool forcatalog = false)
        {
            // The forcatalog flag picks the set: publish targets by default, catalog registration
            // targets when true.
            if (!forcatalog)
            {
                Repositories.Add(repository);
            }
            else
            {
                CatalogRepositories.Add(repository);
            }
            return this;
        }

        public PublishInstruction WithRepositories(IEnumerable<IRepositoryLocator> repositories, bool forcatalog = false)
        {
            // A null sequence is ignored; each item goes through the single-locator overload with
            // the same flag.
            if (repositories != null)
            {
                foreach (var repository in repositories)
                {
                    WithRepository(repository, forcatalog);
                }
            }
            return this;
        }

        public PublishInstruction WithRepository(string uri, bool forcatalog = false)
        {
            // A null uri is ignored, and so is one that RM.GetRepositoryLocator does not turn into
            // a locator, because the type pattern fails on null.
            if (null != uri &&
                RM.GetRepositoryLocator(uri) is IRepositoryLocator repository)
            {
                WithRepository(repository, forcatalog);
            }
            return this;
        }

        public PublishInstruction WithIncludeFile(string filename)
        {
            // The list is created on first use, so a fresh instance still has a null IncludeFiles.
            IncludeFiles = IncludeFiles ?? new List<string>();
            IncludeFiles.Add(filename);
            return this;
        }

        public PublishInstruction WithPublishers(IEnumerable<string> urilist)
        {
            // A null list is ignored; each URI is resolved with RepositoryManager.Lookup and added
            // to the catalog set.
            if (urilist != null)
            {
                foreach (var c in urilist)
                {
                    CatalogRepositories.Add(RepositoryManager.Lookup(c));
                }
            }
            return this;
        }

        //-------------------------------------------------------------------------------
        public static PublishInstruction Parse(IEnumerable<string> tokens)
        {
            // State 1 expects an option or a positional working directory; every other state takes
            // the next token as the pending option's value and returns to 1. Example: "-d",
            // "Title", "-k", "x", "docs" gives DisplayName "Title", Keywords ["x"] and
            // WorkingDirectory "docs".
            int state = 1;
            // Set by "-m" and "-l" and never cleared, so every PathSpecModel built after either
            // flag gets required true, including a working directory given later; one given before
            // gets false.
            bool required = false;
            var instance = new PublishInstruction();
            // Role and permission chosen by a "-p*" or "-g*" flag; they apply to the value token
            // read in state 12 or 8.
            var accessrole = SharingRole.PART;
            var privileges = PublicationPermission.Read;
            string sk = null;
            // Distinguishes "-il" from "-i"; state 2 reads it to send the value to LogoURI or to
            // IncludeFiles.
            bool logoimage = false;

            foreach (var p in tokens)
            {
                if (1 == state)
                {
                    // Only state 1 looks for a leading "-", so a value such as "-x" right after
                    // "-d" becomes the display name and is not read as an option.
                    if (p.StartsWith("-"))
                    {
                        switch (p)
                        {
                            case "-a":
                                state = 10;
                                break;
                            case "-t":
                                state = 5;
                                break;
                            case "-tz":
                                // Flags such as "-tz", "-z", "-q", "-u", "-rr" and "-v" take no
                                // value and leave the state at 1.
                                instance.PublicationDate = DateTime.UtcNow;
                                break;
                            case "-d":
                                state = 3;
                                break;
                            case "-dd":
                                state = 9;
                                break;
                            case "-i":
                                logoimage = false;
                                state = 2;
                                break;
                            case "-il":
                                logoimage = true;
                                state = 2;
                                break;
                            case "-m":
                                required = true;
                                state = 6;
                                break;
                            case "-l":
                                required = true;
                                state = 2;
                                break;
                            case "-k":
                                state = 7;
                                break;
                            case "-z":
                                // Action is read by ExecuteAsync: "conceal" recalls, "query" lists
                                // results, and null publishes.
                                instance.Action = "conceal";
                                break;
                            case "-q":
                                instance.Action = "query";
                                break;
                            case "-u":
                                instance.Kind = ManifestKind.Group;
                                break;
                            case "-r":
                                state = 4;
                                break;
                            case "-rr":
                                instance.Kind = ManifestKind.Publisher;
                                break;
                            case "-rz":
                            // The value after "-rz" is added as a catalog repository through the
                            // string overload, so an unresolved URI is skipped silently.
                            case "--register-at-repository":
                                state = 16;
                                break;
                            case "-p":
                                accessrole = SharingRole.PART;
                                state = 12;
                                break;
                            case "-pa":
                                accessrole = SharingRole.MEMBER;
                                state = 12;
                                break;
                            case "-pr":
                                accessrole = SharingRole.READER;
                                state = 12;
                                break;
                            case "-po":
                                accessrole = SharingRole.OWNER;
                                state = 12;
                                break;
                            case "-g":
                            // "-g" and "-gr" grant read, "-gw" grants write; the grantee is the
                            // next token.
                            case "-gr":
                                privileges = PublicationPermission.Read;
                                state = 8;
                                break;
                            case "-gw":
                                privileges = PublicationPermission.Write; 
                                state = 8;
                                break;
                            case "-s":
                                state = 13; 
                                break;
                            case "-v":
                                // A flag with no value that makes Trace, Warning and progress
                                // messages print during ExecuteAsync.
                                instance.Verbose = true;
                                break;
                            case "--version":
                                state = 11;
                                break;
                            case "--pubid":
                                state = 17;
                                break;
                            default:
                                // An unknown option stops parsing with an exception. If the tokens
                                // end while a value is still expected, that option is dropped
                                // without error.
                                throw new ArgumentException("E4504-19: publish option " + p.Quote() + " was not supported.");
                        }
                    }
                    else
                    {
                        // A later positional token replaces an earlier one, so only the last
                        // working directory is kept.
                        instance.WorkingDirectory = new PathSpecModel(p, required);
                    }
                }
                else if (2 == state)
                {
                    // The include list is created even when the value goes to LogoURI.
                    instance.IncludeFiles = instance.IncludeFiles ?? new List<string>();
                    if (logoimage)
                    {
                        instance.LogoURI = p;
                    }
                    else
                    {
                        instance.IncludeFiles.Add(p);
                    }
                    state = 1;
                }
                else if (3 == state)
                {
                    instance.DisplayName = p;
                    state = 1;
                }
                else if (4 == state)
                {
                    instance.WithRepository(p);
                    state = 1;
                }
                else if (5 == state)
                {
                    // Enum.TryParse is case-sensitive by default and also accepts numeric strings,
                    // so "-t Group" works but "-t group" throws.
                    if (Enum.TryParse(p, out ManifestKind rd))
                    {
                        instance.Kind = rd;
                    }
                    else
                    {
                        throw new ArgumentException("E4954-08: manifest kind argument was not accepted.");
                    }
                    state = 1;
                }
                else if (6 == state)
                {
                    instance.ManifestFile = new PathSpecModel(p, required);
                    state = 1;
                }
                else if (7 == state)
                {
                    instance.Keywords = instance.Keywords ?? new List<string>();
                    instance.Keywords.Add(p);
                    state = 1;
                }
                else if (8 == state)
                {
                    // The ACL is created on the first grant; each grant adds the token with the
                    // permission chosen by the preceding flag.
                    instance.AccessControl = instance.AccessControl ?? new PublicationACL();
                    instance.AccessControl.WithEntry(p, privileges);
                    state = 1;
                }
                else if (9 == state)
                {
                    instance.Description = p;
                    state = 1;
                }
                else if (10 == state)
                {
                    instance.Author = p;
                    state = 1;
                }
                else if (11 == state)
                {
                    instance.Version = p;
                    state = 1;
                }
                else if (12 == state)
                {
                    // The participant gets the role picked by "-p", "-pa", "-pr" or "-po".
                    instance.Participants.WithParticipant(p, accessrole);
                    state = 1;
                }
                else if (13 == state)
                {
                    instance.Services = instance.Services ?? new List<ServiceDescriptor>();
                    // "-s" records only a service kind; Location stays unset.
                    instance.Services.Add(new ServiceDescriptor() { ServiceKind = p });
                    state = 1;
                }
                else if (14 == state)
                {
                    sk = p;
                    state = 15;
                }
                else if (15 == state)
                {
                    instance.Services = instance.Services ?? new List<ServiceDescriptor>();
                    instance.Services.Add(new ServiceDescriptor() { ServiceKind = sk, Location = p });
                    state = 1;
                }
                else if (16 == state)
                {
                    instance.WithRepository(p, true);
                    state = 1;
                }
                else if (17 == state)
                {
                    instance.PublicationIdentifier = p;
                    state = 1;
                }
            }

            // Parse checks only option names and the manifest kind; how options fit together is
            // checked in ExecuteAsync.
            return instance;
        }

        //-------------------------------------------------------------------------------
        public override async Task ExecuteAsync(IInstructionContext ic)
        {
            var isdirectorygiven = false;

            // Throws before any other work when no security context can be found for Author.
            var author = EnsureAuthor(ic);
            // An author already listed keeps their role; only a missing author is added as OWNER,
            // before ImplyWorkingDirectory so that a conversation URI built from participant names
            // includes the author.
            if (Participants.GetParticipant(author.UserName) == null)
            {
                Participants.WithParticipant(author.UserName, SharingRole.OWNER);
            }

            // Must run before TryAnalyseWorkingDirectory, because it may supply a mount path for
            // Container and Conversation kinds that have no directory, creating the mount when it
            // is missing.
            await ImplyWorkingDirectory(ic);

            var mbuilder = CreateManifestBuilder(ic, author);

            // Fails here, before the working directory is examined, when no repository is
            // available or any target lacks write access.
            await ApplyRepositoryBindings(ic, mbuilder);

            // True only when a non-local working directory was found and user-visible; it sets the
            // builder's projector and relative directory.
            isdirectorygiven = TryAnalyseWorkingDirectory(ic, mbuilder);

            switch (Kind)
            {
                // Groups, and users given no working directory, use the author's "contacts/<user>"
                // directory in the "@" collection when it exists; without it a group only warns.
                case ManifestKind.User when !isdirectorygiven:
                case ManifestKind.Group:
                    Check(!isdirectorygiven, "E4950-02: working directory not supported.");
                    var entry = ic.Collections.OpenCollection(new[] { "@" }, false);
                    if (entry != null && entry.FS.IO.Exists("contacts/" + author.UserName))
                    {
                        mbuilder.Projector = entry.FS;
                        mbuilder.WorkingDirectory = "contacts/" + author.UserName;
                        Trace(Verbose, "M4514-11: using existing contact directory.");
                    }
                    else
                    {
                        Warning(Verbose, "M4515-12: contact directory not available.");
                        Check(Kind == ManifestKind.Group, "E4507-06: working directory required.");
                    }
                    break;

                // Publisher manifests take no working directory and carry NetworkLocations
                // instead.
                case ManifestKind.Publisher:
                    Check(!isdirectorygiven, "E4950-02: working directory not supported.");
                    mbuilder.NetworkLocations = NetworkLocations;
                    break;

                // These kinds accept a manifest with or without a working directory.
                case ManifestKind.Conversation:
                case ManifestKind.Container:
                case ManifestKind.Instruction:
                    break;

                // Any other kind, including User when a directory was given, needs a working
                // directory.
                default:
                    Check(isdirectorygiven, "E4507-06: working directory required.");
                    break;
            }

            // Applied after every source of CollectionURI has had its chance; Services and
            // IncludeFiles may still be null here.
            mbuilder.WithCollectionURI(CollectionURI);
            mbuilder.WithServices(Services);
            mbuilder.WithIncludeFiles(IncludeFiles, IncludeDisposition.Attachment);
            if (References != null)
            {
                mbuilder.References = References;
            }

            // Validation runs before the trace and the identifier read-back, so all three actions
            // work on a validated builder.
            mbuilder.Validate();

            Trace(Verbose, "M4507-07: DORLERIA instruction PUBLISH:", mbuilder.ManifestToPublish.ToDebugString(), mbuilder.ChangeSet.ToDebugString(), (Kind, mbuilder.WorkingDirectory, mbuilder.ContentType, mbuilder.Repositories.ToList()).ToDebugString());

            // Copied back from the builder so the instruction reports the identifier the builder
            // holds after validation, not only a "--pubid" value.
            PublicationIdentifier = mbuilder.PublicationIdentifier;
            if (Action == "conceal") 
            {
                ic.Print("M4513-18: concealing " + mbuilder.Kind.ToString().Quote() + " ...");
                await DORLERIAPublisher.Recall(mbuilder);
            }
            else if (Action == "query")
            {
                var prlist = await DORLERIAPublisher.Query(mbuilder);
                ic.PrintPublicationResults(prlist);
            }
            else
            {
                await PublishWork(ic, mbuilder);
                ManifestPublished = mbuilder.ManifestToPublish;
            }
        }

        //-------------------------------------------------------------------------------
        void ImplyCollectionURI()
        {
            // Only Container and Conversation kinds get an implied URI, and only when none was
            // given: a container gets a new one, a conversation one built from Discriminator and
            // the participants' user names.
            if (CollectionURI == null)
            {
                string uri;
                switch (Kind)
                {
                    case ManifestKind.Container:
                        uri = PublicationOperations.CreateCollectionURI();
                        SetCollectionURI(uri, "implicit-publication");
                        break;
                    case ManifestKind.Conversation:
                        uri = PublicationOperations.BuildConversationURI(Discriminator, Participants.Participants.Select(p => p.UserName));
                        SetCollectionURI(uri, "implicit-conversation");
                        break;
                }
            }
        }

        //-------------------------------------------------------------------------------
        void SetCollectionURI(string argument, string origin)
        {
            // The first value set wins; a later different value only warns, and an equal one is
            // silent. Example: "existing-mount" sets "a", then "existing-directory" offers "b":
            // "a" stays and the warning names both origins.
            if (CollectionURI == null)
            {
                CollectionURI = argument;
                CollectionURIOrigin = origin;
                Trace(Verbose, "M4950-07: using collection-uri " + CollectionURI.Quote() + " from [" + origin + "].");
            }
            else if(!CollectionURI.Equals(argument))
            {
                Warning(true, "W5138-04: found collection-uri clash between " + CollectionURI + " from " + CollectionURIOrigin + " and " + argument + " from " + origin + "; ignored latter.");
            }
        }

        //-------------------------------------------------------------------------------
        async Task CheckRepositoryAccess(IInstructionContext ic, IRepositoryLocator[] repositories)
        {
            var repmon = ic.Collections.Repositories;
            // Every monitor status is fetched at once, and all unwritable repositories are
            // gathered so the error lists every denied location, not only the first.
            var monitors = await Task.WhenAll(repositories.Select(r => repmon.GetMonitorStatus(r)));
            var unwritable = monitors.Where(m => !IsRepositoryWritable(m));
            if (unwritable.Any())
            {
                throw new RepositoryAccessException("E4951-13: repository write access denied: " + unwritable.Select(r => r.Location).ToSeparatorList());
            }
        }

        //-------------------------------------------------------------------------------
        bool IsRepositoryWritable(RepositoryMonitorStatus status)
        {
            var iswritable = false;
            // Only general access of exactly "Write" or "Owner" counts as writable; a null session
            // yields null and falls through to false.
            switch(status.Session?.GeneralAccess)
            {
                case "Write":
                case "Owner":
                    iswritable = true;
                    break;
            }
            return iswritable;
        }

        //-------------------------------------------------------------------------------
        async Task ImplyWorkingDirectory(IInstructionContext ic)
        {
            string mountpath = null;
            // With no working directory, only Container and Conversation kinds get a mount path,
            // which comes from CollectionURI as implied just before; other kinds leave
            // WorkingDirectory null.
            if (WorkingDirectory == null)
            {
                ImplyCollectionURI();          
                switch (Kind)
                {
                    case ManifestKind.Container:
                        mountpath = PublicationOperations.BuildConversationMountPath(CollectionURI, Kind);
                        break;
                    case ManifestKind.Conversation:
                        mountpath = PublicationOperations.BuildConversationMountPath(CollectionURI);
                        break;
                }
                if (mountpath != null)
                {
                    WorkingDirectory = new PathSpecModel(mountpath);
                    // A missing mount is created by running a CollectionMountInstruction in the
                    // same context with CreateIf set, so the later directory analysis finds it.
                    if (!ic.Collections.Exists(WorkingDirectory.Segments))
                    {
                        Trace(true, "M4950-08: use [CollectionMountInstruction] for " + WorkingDirectory.PathString + " -> " + CollectionURI + " ...");
                        var mount = new CollectionMountInstruction();
                        mount.CollectionURI = CollectionURI;
                        mount.MountPath = WorkingDirectory.PathString;
                        mount.CreateIf = true;
                        Trace(Verbose, "M5107-11: collection " + CollectionURI.Quote() + " creating in " + WorkingDirectory.PathString.Quote() + " ...");                     
                        await mount.ExecuteAsync(ic);
                    }
                }
            }
            else
            {
                var entry = ic.Collections.OpenCollection(WorkingDirectory.Segments, true);
                if (entry != null)
                {
                    // The working directory is deeper than the collection's root. Group and
                    // Instruction kinds return without taking the collection URI; every other kind
                    // is rejected.
                    if (WorkingDirectory.Segments.Skip(entry.PresentationPath.Length).Any())
                    {
                        switch (Kind)
                        {
                            case ManifestKind.Group:
                            case ManifestKind.Instruction:
                                return;

                            default:
                                throw new NotSupportedException("E5138-05: cannot publish " + Kind + " in collection subdirectory.");
                        }
                    }
                    // A working directory at a mount's root adopts that mount's collection URI.
                    SetCollectionURI(entry.CollectionURI, "existing-mount");
                }
            }
        }

        //-------------------------------------------------------------------------------
        bool TryAnalyseWorkingDirectory(IInstructionContext ic, DORLERIAManifestBuilder mbuilder)
        {
            var isdirectorygiven = false;
            if (WorkingDirectory != null)
            {
                // Local paths are rejected outright; otherwise ApplyWorkingDirectory either
                // resolves the directory or throws, so a true result always means a resolved
                // directory.
                if (WorkingDirectory.IsLocal)
                {
                    throw new NotSupportedException("E4522-11: local publication not supported.");
                }
                else
                {
                    ApplyWorkingDirectory(ic, mbuilder);
                    isdirectorygiven = true;
                }
            }

            return isdirectorygiven;
        }

        //-------------------------------------------------------------------------------
        DORLERIAManifestBuilder CreateManifestBuilder(IInstructionContext ic, ISecurityContext author)
        {
            // Copies the instruction's settings into a new builder; optional properties below are
            // set only when non-null, so the builder's defaults stay otherwise.
            var mbuilder = new DORLERIAManifestBuilder().WithWorkspace(ic.Collections);
            mbuilder.Author = author;
            mbuilder.Kind = Kind;
            mbuilder.PublicationDate = PublicationDate;
            mbuilder.MessageIntent = MessageIntent;
            mbuilder.Sharing = Participants;
            mbuilder.DisplayName = DisplayName;
            mbuilder.Description = Description;
            mbuilder.EnableComments = EnableComments;
            mbuilder.PublicationIdentifier = PublicationIdentifier;
            mbuilder.AddKeywords(Keywords, false);

            // An "Owner" property is written only when a separate attachment signer is given,
            // compared by reference with the author's context.
            if (AttachmentSigner != null && AttachmentSigner != author)
            {
                mbuilder.SetPropertyText("Owner", AttachmentSigner.UserName);
            }

            if (Version != null)
            {
                mbuilder.SetPropertyText("Version", Version);
            }
            if (LogoURI != null)
            {
                mbuilder.WithLogoURI(LogoURI);
            }
            if (MainContentURI != null)
            {
                mbuilder.WithMainContentURI(MainContentURI);
            }
            if (RevenueAccountURI != null)
            {
                mbuilder.SetPropertyText("RevenueAccountURI", RevenueAccountURI);
            }

            return mbuilder;
        }

        //-------------------------------------------------------------------------------
        async Task ApplyRepositoryBindings(IInstructionContext ic, DORLERIAManifestBuilder mbuilder)
        {
            // Publish targets are checked for write access; catalog repositories are resolved
            // through the context and passed on without that check.
            var repositories = await EnsureRepositories(ic);
            mbuilder.WithRepositories(repositories);

            var publishers = ic.GetRepositories(CatalogRepositories);
            mbuilder.WithPublishers(publishers);
        }

        //-------------------------------------------------------------------------------
        async Task PublishWork(IInstructionContext ic, DORLERIAManifestBuilder mbuilder)
        {
            // Publishing happens only when the builder requires it; either way the code goes on to
            // the save step.
            if (mbuilder.IsPublicationRequired)
            {
                if (Verbose)
                {
                    ic.Print("M4504-21: publishing " + mbuilder.Kind.ToString().Quote() + " ...");
                }

                var resolver = new DORLERIACertificateResolver(ic.Collections);
                // Captured before publishing so that the trust entry for this identifier is
                // invalidated after the publish.
                var pubid = mbuilder.PublicationIdentifier;
                // The returned flag is ignored, and pubman is passed to Publish in either case.
                ic.Collections.TryGetService<IPublicationManager>(out var pubman);
                var result = await DORLERIAPublisher.Publish(mbuilder, resolver, ic.Collections.ManifestCache, AttachmentSigner, pubman);
                if (Verbose)
                {
                    ic.PrintPublicationResults(result);
                }

                ic.Collections.Trust.Invalidate(pubid);

                // Registration runs after the publication has gone out, so a registration failure
                // throws after publishing and skips the manifest save below.
                await RegisterPublications(mbuilder, result);
            }

            // Saving is decided separately from publishing; when the manifest cannot be saved,
            // only a warning appears.
            if (mbuilder.CanManifestBeSaved)
            {
                if (Verbose)
                {
                    ic.Print("M4514-09: capturing manifest ...");
                }

                Trace(Verbose, "M4532-16: DORLERIA capture MANIFEST " + mbuilder.Kind.ToString() + " to " + mbuilder.WorkingDirectory.Quote() + ":", mbuilder.ManifestToCapture.ToDebugString());
                mbuilder.Save();
            }
            else
            {
                Warning(Verbose, "W4514-05: manifest was not captured.");
            }
        }

        //-------------------------------------------------------------------------------
        IEnumerable<IRepositoryLocator> GetRepositories(IInstructionContext ic)
        {
            // Explicit repositories take precedence; an empty set falls back to the context's
            // default, and when there is no default the instruction fails.
            IEnumerable<IRepositoryLocator> repositories = Repositories?.Any() == true ? Repositories : null;
            if(repositories == null)
            {
                var default_repository = ic.GetRepository();
                if (default_repository != null)
                {
                    repositories = new IRepositoryLocator[] { default_repository };
                }
                else
                {
                    throw new RepositoryMissingException("E4515-09: repository required.");
                }
            }
            return repositories;
        }

        //-------------------------------------------------------------------------------
        void ApplyWorkingDirectory(IInstructionContext ic, DORLERIAManifestBuilder mbuilder)
        {
            var stats = ic.Collections.GetStats(out var ce, WorkingDirectory.Segments);
            // The path must resolve to a collection entry with stats that are user-visible;
            // anything else throws below.
            if (ce != null && stats != null && stats.IsUserVisible())
            {
                mbuilder.Projector = ce.FS;

                // Drops the mount's own segments to get a path inside the collection. Example:
                // mount ["m","c"] and working directory ["m","c","docs"] give ["docs"]; the
                // working directory ["m","c"] gives an empty path.
                var relative = WorkingDirectory.Segments.Skip(ce.PresentationPath.Length).ToArray();
                mbuilder.WorkingDirectory = relative.ToPath();

                // An empty relative path means the directory is the collection root, so that
                // collection's URI becomes a candidate CollectionURI.
                if(relative.Length == 0)
                {
                    // working-directory was identifying collection entry point
                    SetCollectionURI(ce.CollectionURI, "existing-directory");
                }
            }
            else
            {
                throw new System.IO.FileNotFoundException("E4522-12: object " + WorkingDirectory.Segments.ToRootedPath().Quote() + " was not found or cannot be published.");
            }
        }

        //-------------------------------------------------------------------------------
        async Task RegisterPublications(DORLERIAManifestBuilder mbuilder, PublicationResultCollection result)
        {
            IEnumerable<IRepositoryLocator> publishers = CatalogRepositories;
            // Runs only when catalog repositories were requested. Registrations run concurrently,
            // and the builder is given the publishers only if all of them succeed, since
            // Task.WhenAll rethrows a failure.
            if (publishers != null && publishers.Any())
            {
                Trace(true, "R4981-11: register at publisher(s):", publishers.Select(p => p.Location).ToSeparatorList("\n"));

                var tasks = publishers.Select(r => RegisterPublication(mbuilder, r));
                await Task.WhenAll(tasks);

                mbuilder.WithPublishers(publishers);
            }
        }

        //-------------------------------------------------------------------------------
        async Task RegisterPublication(DORLERIAManifestBuilder mbuilder, IRepositoryLocator repo)
        {
            var s = DRATAVELFactory.GetSerializer();

            // The repository client is obtained for the author's security context, so the request
            // is made as the author.
            repo.GetRepositoryService(out ICUBE4365Client client, mbuilder.Author);

            // The request carries the identifier, publish target locations, date, kind and the
            // author's raw end certificate; it is serialized into the content of a "register"
            // manifest request.
            var qp = new PublisherRequest();

            qp.PublicationIdentifier = mbuilder.PublicationIdentifier;
            qp.Repositories = mbuilder.Repositories.Select(r => r.Location).ToList();
            qp.PublicationDate = mbuilder.PublicationDate;
            qp.ManifestKind = mbuilder.Kind.ToString();
            qp.EncodedCertificate = mbuilder.Author.EndCertificate.RawData;
            var qm = new ManifestRequest();
            qm.ContentType = "cube/people-4981";
            qm.Content = s.SerializeToArray(qp);
            qm.Action = "register";
            var rm = await client.Manifest(qm);
            // A non-null ErrorMessage in the reply means registration failed; it is parsed into a
            // summary exception that becomes the inner exception of the thrown error.
            var rp = s.DeserializeFromBuffer<PublisherResponse>(rm.Content);
            var errormessage = rp.ErrorMessage;
            if (errormessage != null)
            {
                Exception summaryerror = new ApplicationException("E5154-05: CUBE publication catalog registration failed, host errors may follow.");
                summaryerror = summaryerror.ParseSummaryErrorMessage(errormessage, typeof(ManifestRegistrationException));
                throw new PublicationRegistrationException("E5030-03: CUBE publication " + mbuilder.PublicationIdentifier.Quote() + " at " + repo.Location.Quote() + " failed.", summaryerror);
            }
        }

        //-------------------------------------------------------------------------------
        async Task<IRepositoryLocator[]> EnsureRepositories(IInstructionContext ic)
        {
            // Materialized once so that the access check and the builder see the same array;
            // GetRepositories has already thrown when it found none.
            var repositories = GetRepositories(ic).ToArray();
            if (!repositories.Any())
            {
                throw new ArgumentException("E4951-12: repository required.");
            }

            await CheckRepositoryAccess(ic, repositories);
            return repositories;
        }

        //-------------------------------------------------------------------------------
        ISecurityContext EnsureAuthor(IInstructionContext ic)
        {
            // The pattern fails on null, so a missing security context for Author ends the
            // instruction with an ArgumentException.
            if (!(ic.GetSecurity(Author) is ISecurityContext author))
            {
                throw new ArgumentException("E4515-20: publication author required.");
            }
            return author;
        }
    }
}
