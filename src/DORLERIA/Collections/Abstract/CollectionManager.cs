/*
 * Keeps a registry of collections, each keyed by its normalized URI, and shows the mounted ones as
 * a single namespace tree that supports reading, writing, opening files and locking. Requests to
 * mount, unmount, install a mount table, read a manifest, activate an application or dispose are
 * queued as events on the StatefulObject base, and the handlers registered in the constructor run
 * them. A mount acquires its entry asynchronously, places it in the tree, and then completes the
 * caller's task through a MountCompletedEvent. Two structures hold the shared state: _collections,
 * keyed by URI, and _tree, keyed by presentation path; each is locked on itself. Dispose moves the
 * state from Ready to Disposing, where every collection is unmounted, and then to Final.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DORLERIA.Changes;
using DORLERIA.Collections.Data;
using DORLERIA.Collections.Entries;
using DORLERIA.Diagnostics;
using DORLERIA.Exceptions;
using DORLERIA.Extensions;
using DORLERIA.FileSystems;
using DORLERIA.Interfaces;
using DORLERIA.Local;
using DORLERIA.Manifest;
using DORLERIA.Namespaces;
using DORLERIA.Publications;
using DORLERIA.Replication;
using DORLERIA.Repositories;
using DORLERIA.Security;
using DORLERIA.Security.Data;
using DORLERIA.Streams;
using DORLERIA.Validation;
using Common;
using Common.Stateful;
using Security.Context;

namespace DORLERIA.Collections.Abstract
{
  /// <summary>
  /// Derived classes extend this class through the virtual On* hooks, OnGetService, Messages and
  /// CleanupCollectTasks.
  /// </summary>
  public abstract class CollectionManager:StatefulObject,ICollectionFactoryParameters,ICollectionManagerClients,IGroupSecurityFactory,ICollectionPresenter,ICollectionFactory,IServiceProvider,ICollectionManager,ICollectionManagerBase,INamespaceIO,IDisposable,ICryptogramHandler,IManifestSource
  {
    /// <summary>
    /// The state in which mounts are accepted; InitializeIf enters it from Initial on the first
    /// mount or manifest read.
    /// </summary>
    protected class Ready:StateBase
    {
      public Ready()
      {
      }
    }
    /// <summary>
    /// Entering this state starts CleanupWork, and the DisposeCompletedEvent queued when that
    /// finishes moves the manager to Final.
    /// </summary>
    protected class Disposing:StateBase
    {
      public Disposing()
      {
      }
    }
    /// <summary>
    /// Carries one mount request. MountComplete sets its result on success and
    /// ProcessMountCompleted completes it; ProcessMount completes it directly when starting the
    /// mount throws.
    /// </summary>
    protected class MountEvent:WaitableEventTask<ICollectionManagerEntry>
    {
      public string CollectionURI {get;}
      public CollectionMountParameters Parameters {get;}

      public MountEvent(string colluri,CollectionMountParameters parameters)
      {
        CollectionURI=colluri;
        Parameters=parameters;
      }
      public override string ToString() => GetType().Name;
    }
    /// <summary>
    /// Queued from a thread-pool continuation so the mount finishes inside event processing;
    /// Exception is null when acquisition succeeded.
    /// </summary>
    protected class MountCompletedEvent:EventBase
    {
      public readonly MountEvent Trigger;
      public readonly Exception Exception;

      public MountCompletedEvent(MountEvent e,Exception exception)
      {
        Trigger=e;
        Exception=exception;
      }
    }
    /// <summary>
    /// Queued after an entry's own unmount finishes, so that removing it from the tree and the
    /// dictionary happens inside event processing.
    /// </summary>
    class UnMountCompletedEvent:WaitableEventTaskBase<bool>
    {
      public CollectionEntry Entry {get;}

      public UnMountCompletedEvent(CollectionEntry entry,Exception error)
      {
        Entry=entry;
      }
    }
    protected class DefaultSecurityEvent:EventBase
    {
      public DefaultSecurityEvent()
      {
      }
    }
    /// <summary>
    /// Parameters holds the tables to install; Result receives one MountTableResult per record
    /// across all tables.
    /// </summary>
    protected class MountTableInstallEvent:WaitableEventTaskBase<MountTable[],MountTableResult[]>
    {
      public MountTableInstallEvent(MountTable[] tables):base(tables)
      {
      }
      public override string ToString() => GetType().Name;
    }
    /// <summary>
    /// Routes manifest-cache reads through the event queue, so a read is handled in turn with mount
    /// and dispose events.
    /// </summary>
    protected class ManifestReadEvent:WaitableEventTaskBase<ChangeSet>
    {
      public ReadOptions Options {get;}
      
      public ManifestReadEvent(ReadOptions options)
      {
        Options=options;
      }
    }
    /// <summary>
    /// Although named a URI, WorkspaceURI is used as a tree path for OpenCollection.
    /// </summary>
    protected class ApplicationActivateEvent:WaitableEventTask<int>
    {
      public string[] WorkspaceURI {get;}

      public ApplicationActivateEvent(string[] workspaceuri)
      {
        WorkspaceURI=workspaceuri;
      }
    }
    class NotifyChangeEvent:EventBase
    {
      public CollectionEntry Entry {get;}

      public NotifyChangeEvent(CollectionEntry entry)
      {
        Entry=entry;
      }
    }
    /// <summary>
    /// While the manager is Disposing, this event is parked in _disposewaiters and is only
    /// completed when Final is entered.
    /// </summary>
    protected class DisposeEvent:WaitableEventBase
    {
      public DisposeEvent()
      {
      }
    }
    protected class DisposeCompletedEvent:EventBase
    {
      public DisposeCompletedEvent()
      {
      }
    }
    /// <summary>
    /// One slice of a split change set, paired with the mounted entry whose file system will write
    /// it.
    /// </summary>
    class PartialWrite
    {
      public CollectionEntry Entry;
      public ChangeSet ChangeSet;
    }
    /* BEGIN FIELDS */
    private readonly Tree<CollectionEntry> _tree=new Tree<CollectionEntry>();
    /// <summary>
    /// Entries keyed by the normalized collection URI string. _tree maps presentation paths to
    /// entries instead, and a null value there marks a node with no mounted entry. Each structure
    /// is locked on itself.
    /// </summary>
    private readonly Dictionary<string,CollectionEntry> _collections=new Dictionary<string,CollectionEntry>();
    /// <summary>
    /// Holds DisposeEvents that arrived while Disposing; OnEnterFinal completes them all.
    /// </summary>
    protected readonly WaitableEventQueue<WaitableEvent> _disposewaiters=new WaitableEventQueue<WaitableEvent>();
    readonly Lazy<IAONProtectionService> _protection;
    /// <summary>
    /// Used by ValidateProtection if it was set before Protection was first read.
    /// </summary>
    IAONProtectionService _customprotection;
    /// <summary>
    /// Used by ValidateCertificateManager if it was set before Certificates was first read.
    /// </summary>
    ICertificateManager _givencertificatemanager;
    readonly Lazy<ICertificateManager> _certificatemanager;
    readonly Lazy<IManifestCache> _manifestcache;
    IRepositoryLocator _defaultrepository;
    ISecurityContext _defaultsecurity;
    readonly Lazy<ITrustMonitor> _trust;
    /// <summary>
    /// Used by ValidateTrust if it was set before Trust was first read.
    /// </summary>
    ITrustMonitor _giventrust;
    /// <summary>
    /// Set when a default-document entry finishes mounting or when an application is installed;
    /// ApplicationDeactivate does not clear it.
    /// </summary>
    string[] _defaultdocument;
    readonly Lazy<IRepositoryMonitor> _repositorymonitor;
    /// <summary>
    /// Guards _notifyhandlers; TriggerChangeNotify copies the delegate under this lock and invokes
    /// it outside it.
    /// </summary>
    readonly object _notifylock=new object();
    NamespaceEventHandler _notifyhandlers;
    /* END FIELDS */

    /* BEGIN PROPERTIES */
    public ICollectionManagerEntry ActiveApplication {get;private set;}
    /// <summary>
    /// The setter throws once the lazy value exists, so a custom manager must be assigned before
    /// the first read.
    /// </summary>
    public ICertificateManager Certificates
    {
      get => _certificatemanager.Value;
      set => SetCertificateManager(value);
    }
    public ISecurityContext DefaultSecurity
    {
      get => _defaultsecurity;
      set => SetDefaultSecurity(value);
    }
    /// <summary>
    /// Falls back to "anonymous" when there is no default security context or its UserName is null.
    /// </summary>
    public string DefaultUserName => DefaultSecurity?.UserName??"anonymous";
    public string[] DefaultDocument => _defaultdocument;
    public string DefaultContainerDirectory {get;set;}
    public IRepositoryLocator DefaultRepository
    {
      get => _defaultrepository;
      set => SetDefaultRepository(value);
    }
    public IEnumerable<ICollectionManagerEntry> Entries => GetEntries();
    public bool IsAutoLoginEnabled {get;set;}
    /// <summary>
    /// Backs the locking methods below; each of them delegates to it.
    /// </summary>
    internal LockManager LM {get;}
    public IManifestCache ManifestCache => _manifestcache.Value;
    /// <summary>
    /// Null unless a derived class overrides it.
    /// </summary>
    public virtual IMessageSpooler Messages => null;
    public IAONProtectionService Protection
    {
      get => _protection.Value;
      set => SetProtection(value);
    }
    public IRepositoryMonitor Repositories => _repositorymonitor.Value;
    public ITrustMonitor Trust
    {
      get => _trust.Value;
      set => SetTrust(value);
    }
    public bool WasDisposed {get;protected set;}
    /* END PROPERTIES */

    /* BEGIN EVENTS */
    public event NamespaceEventHandler CollectionChanged
    {
      // Both accessors lock _notifylock so that combining delegates cannot race with
      // TriggerChangeNotify's copy.
      add {lock (_notifylock) {_notifyhandlers+=value;}}
      remove {lock (_notifylock) {_notifyhandlers-=value;}}
    }
    /* END EVENTS */

    public CollectionManager()
    {
      // initialize lazy objects.
      _manifestcache=new Lazy<IManifestCache>(ValidateManifestCache);
      // Lazy<T> built from a factory alone uses thread-safe execution and publication, so each
      // Validate* factory runs at most once. Reading Certificates also reads Protection, which
      // fixes the protection service at the same time.
      _certificatemanager=new Lazy<ICertificateManager>(ValidateCertificateManager);
      _repositorymonitor=new Lazy<IRepositoryMonitor>(ValidateRepositoryMonitor);
      _protection=new Lazy<IAONProtectionService>(ValidateProtection);
      _trust=new Lazy<ITrustMonitor>(ValidateTrust);
      // initialize logical objects.
      LM=new LockManager(this);
      // Auto-login starts enabled.
      IsAutoLoginEnabled=true;
      // Registers this manager as a cryptogram handler; OnEnterFinal repeats the call with a
      // second argument of true.
      DORLERIACryptogramCache.RegisterHandler(this);
      // Binds each event type to its handler; the base class calls these handlers while it
      // processes queued events.
      AddHandler<MountEvent>(ProcessMount);
      AddHandler<MountCompletedEvent>(ProcessMountCompleted);
      AddHandler<DefaultSecurityEvent>(ProcessDefaultSecurity);
      AddHandler<MountTableInstallEvent>(ProcessMountTableInstall);
      AddHandler<ApplicationActivateEvent>(ProcessApplicationActivate);
      AddHandler<UnMountCompletedEvent>(ProcessUnMountCompleted);
      AddHandler<DisposeCompletedEvent>(ProcessDisposeCompleted);
      AddHandler<ManifestReadEvent>(ProcessManifestRead);
      AddHandler<NotifyChangeEvent>(ProcessNotifyChange);
      AddHandler<DisposeEvent>(ProcessDispose);
    }

    /* BEGIN TRACE SETTINGS */
    protected bool Verbose => ClassTrace.IsTraceEnabled(typeof(DORLERIAWorkspaceVerboseTraceFlag));
    protected override bool ShowState => ClassTrace.IsTraceEnabled(typeof(DORLERIAWorkspaceStateTraceFlag));
    protected override bool ShowEvents => ClassTrace.IsTraceEnabled(typeof(DORLERIAWorkspaceEventsTraceFlag));
    /// <summary>
    /// Validation tracing has no flag of its own and follows Verbose.
    /// </summary>
    protected bool ShowValidation => Verbose;
    protected bool ShowMount => ClassTrace.IsTraceEnabled(typeof(DORLERIAWorkspaceMountTraceFlag));
    protected bool ShowIO => ClassTrace.IsTraceEnabled(typeof(DORLERIAWorkspaceIOTraceFlag));
    protected bool ShowChangeNotify => ClassTrace.IsTraceEnabled(typeof(DORLERIAWorkspaceChangeNotifyTraceFlag));
    protected bool ShowSecurity => ClassTrace.IsTraceEnabled(typeof(DORLERIASecurityTraceFlag));
    /* END TRACE SETTINGS */

    protected void Check(bool condition,string message=default)
    {
      // A false condition throws ApplicationException, using the generic message when none is
      // given.
      if (!condition)
        throw new ApplicationException(message??"M4337-58: collection manager check.");
    }
    protected void Error(bool condition,string message,params object[] data)
    {
      // Logs at Error severity, gated by the condition, and never throws.
      Trace(condition,LogSeverity.Error,message,data);
    }
    protected virtual IAONProtectionService ValidateProtection()
    {
      // A custom service set beforehand wins; otherwise a PfxProtectionService is created.
      var result=_customprotection??new PfxProtectionService();
      Trace(ShowValidation,"M4504-07: using protection-service ["+result+"].");
      return result;
    }
    ICertificateManager ValidateCertificateManager()
    {
      // Building the default manager reads Protection, so after this runs SetProtection throws as
      // well.
      var result=_givencertificatemanager??new DORLERIACertificateManager(Protection);
      Trace(ShowValidation,"M4504-05: using certificate-manager ["+result+"].");
      return result;
    }
    IManifestCache ValidateManifestCache()
    {
      // Registers this manager as a source with no path argument and the publication cache as a
      // source under "~".
      var result=new DORLERIAManifestCache(this);
      result.RegisterSource(this,null);
      result.RegisterSource(new PublicationCacheManifestSource(result),new[] {"~"});
      Trace(ShowValidation,"M4504-06: using manifest-cache ["+result+"].");
      return result;
    }
    ITrustMonitor ValidateTrust()
    {
      var result=_giventrust??new DORLERIATrustMonitor(this);
      return result;
    }
    IRepositoryMonitor ValidateRepositoryMonitor()
    {
      return new RepositoryMonitor(this);
    }
    void CheckMountParameters(CollectionMountParameters p)
    {
      // Null parameters or a null repository list pass. Otherwise every repository must be remote
      // or the call throws; an empty list passes because All on an empty sequence is true.
      if (p!=null&&p.Repositories!=null)
        Check(p.Repositories.All(RepositoryUriValidator.IsRemoteRepository),"E4530-01: remote repository required.");
    }
    protected override void Dispose(bool disposing)
    {
      // When called outside event processing, the call waits for the DisposeEvent to finish.
      // Inside processing it only queues the event, because waiting there would block the queue
      // that has to handle it.
      WasDisposed=true;
      if (IsProcessing==false)
        QueueEvent<DisposeEvent>(new DisposeEvent()).Wait();
      else
        QueueEvent<DisposeEvent>(new DisposeEvent());
    }
    /// <summary>Gets a service given a type.</summary>
    public object GetService(Type stype)
    {
      object result;
      // Asks OnGetService first, then returns this instance if the concrete type implements the
      // requested type, and otherwise returns null.
      var callback=OnGetService(stype);
      if (callback!=null) result=callback;
      else if (stype.IsAssignableFrom(GetType())) result=this;
      else result=null;
      return result;
    }
    protected virtual object OnGetService(Type stype)
    {
      object result;
      // For example, asking for IRepositoryMonitor returns the lazily created RepositoryMonitor.
      if (stype==typeof(IRepositoryMonitor)) result=Repositories;
      else result=null;
      return result;
    }
    public IGroupSecurityMapper GetGroupMapper(
      string groupuri,
      IRepositoryLocator repository=null,
      ISecurityContext actor=null)
    {
      // A missing repository or actor falls back to the current defaults when the call is made.
      return new DORLERIAGroupSecurityMapper(this,groupuri,repository??DefaultRepository,actor??DefaultSecurity);
    }
    public Task<ICollectionManagerEntry> Mount(
      string colluri,
      CollectionMountParameters parameters=null)
    {
      // Parameters are checked synchronously, so a non-remote repository throws to the caller
      // instead of faulting the returned task.
      CheckMountParameters(parameters);
      return QueueEvent<MountEvent>(new MountEvent(colluri,parameters)).Task;
    }
    public Task<MountTableResult[]> Mount(MountTable[] tables)
    {
      return QueueEvent<MountTableInstallEvent>(new MountTableInstallEvent(tables)).Task;
    }
    public IEnumerable<ICollectionManagerEntry> GetCollections()
    {
      // Takes a snapshot under the tree lock so the caller can enumerate without holding it.
      lock (_tree)
        return _tree.All().ToList();
    }
    public Change GetStats(
      out ICollectionManagerEntry container,
      IEnumerable<string> path=default)
    {
      // Walks the tree along path and uses the deepest node reached. The result is null when
      // nothing matches, or when that node is unmounted and path segments remain below it.
      var result=(Change)null;
      path=path??new string[0];
      container=null;
      TreeResult<CollectionEntry> tresult;
      lock (_tree)
        tresult=_tree.GetResultsAlong(path).LastOrDefault();
      if (tresult!=null)
      {
        // Strips the node's own segments. For example, path ["a","b","c"] with an entry mounted at
        // ["a"] leaves ["b","c"] for the entry to resolve.
        path=path.Skip(tresult.Path.Length);
        var entry=tresult.Value;
        container=entry;
        if (container!=null)
        {
          // either single file collection or resource collection.
          if (container.FS is IFileSystemProjector fs) // is mounted.
            result=fs.IO.GetStats(path);
          else if (container is SingleFileCollectionEntry file)
            result=file.GetChangeSet().Elements.First();
          else if (container is ResourceAssemblyCollectionEntry assembly)
            result=assembly.GetStats(path);
          else throw new NotSupportedException("E4339-18: container ["+container+"] did not have a file-system.");
        }
        else if (path.Count()==0)
        {
          // not mounted directory in tree, create a virtual change set for this directory.
          path=new string[] {tresult.Path.LastOrDefault()??"$"};
          // The virtual directory is named after the node's last segment, or "$" for the root.
          result=ChangeSetFactory.Change(path,Template.Directory);
        }
      }
      return result;
    }
    /// <summary>
    /// Blocks on the task; OpenFile always returns an already completed task.
    /// </summary>
    public Stream OpenRead(IEnumerable<string> path=default) => OpenFile(path).Result;
    public Task<Stream> OpenFile(IEnumerable<string> path,FileOpenParameters parameters=default)
    {
      parameters=parameters??new FileOpenParameters();
      var stats=GetStats(out var container,path);
      var isexistent=(stats!=null)&&stats.Kind.IsUserVisible();
      // A missing or invisible object is tolerated only when the mode creates a new file and some
      // collection was found along the path.
      if (isexistent==false)
      {
        if (parameters.Mode.ShouldCreateNewFile()==false)
          throw new FileNotFoundException("E4344-12: file not found.");
        if (container==null) // could not be found.
          throw new DirectoryNotFoundException("E4613-04: collection unavailable.");
      }
      else if (stats.Kind.CanHaveContent()==false)
        throw new FileNotFoundException("E4344-13: object has no content.");
      // Removes the container's mount path. For example, ["docs","x.txt"] with the container at
      // ["docs"] opens "x.txt" in that collection's file system.
      var altered=path.Skip(container.PresentationPath.Length).ToPath();
      Trace(ShowIO,"M4607-11: open file "+path.ToRootedPath().Quote()+" ...",parameters.ToDebugString());
      var result=container.FS.OpenFile(altered,parameters.Mode,parameters.Access);
      return Task.FromResult(result);
    }
    public ICollectionManagerEntry OpenCollectionURI(string colluri)
    {
      // Looks the URI up without creating anything, so a URI that was never mounted yields null.
      return GetEntry(colluri);
    }
    public ICollectionManagerEntry OpenCollection(IEnumerable<string> path,bool ancestor=false)
    {
      ICollectionManagerEntry result;
      // With ancestor, returns the deepest node along the path that holds an entry, since OfType
      // skips the null nodes; otherwise it needs an exact match.
      lock (_tree)
        if (ancestor)
          result=_tree.AllAlong(path).Select(t=>t.Value).OfType<CollectionEntry>().LastOrDefault();
        else 
          result=_tree.Get(path);
      return result;
    }
    public Task<bool> UnMount(string filename) => UnMount(PathBuilder.Parse(filename));
    public async Task<bool> UnMount(IEnumerable<string> path)
    {
      var result=false;
      var unmount=(CollectionEntry)null;
      // The tree node is removed under the lock before the entry unmounts. The result is false
      // when no entry sits at exactly this path.
      lock (_tree)
      {
        var entry=_tree.Get(path);
        if (entry!=null)
        {
          unmount=entry;
          Trace(Verbose,"M4521-09: unmount "+entry.FileName.Quote()+" ...");
          _tree.Remove(entry.PresentationPath);
          result=true;
        }
      }
      if (result)
        result=await UnMount((ICollectionManagerEntry)unmount);
      return result;
    }
    public async Task<bool> UnMount(ICollectionManagerEntry argument)
    {
      // Only entries still registered in _collections are unmounted, but true is returned either
      // way. The continuation queues an UnMountCompletedEvent, whose handler removes the entry
      // from the tree and the dictionary.
      if (argument is CollectionEntry entry&&IsValidEntry(entry))
      {
        OnUnMountBefore(entry);
        await
          entry.UnMount()
            .ContinueWith(t=>CollectionUnMounted(t,entry));
      }
      return true;
    }
    ISecurityContext ICollectionFactory.GetDefaultSecurityContext(CollectionEntry entry)
    {
      return DefaultSecurity;
    }
    IFileSystemProjector ICollectionFactory.CreateFileSystem(CollectionEntry entry)
    {
      // A new CollectionFactory is created for each call.
      return new CollectionFactory(this).CreateFileSystem(entry);
    }
    void ICollectionPresenter.NotifyChange(CollectionEntry entry,ChangeSet cset)
    {
      // Invalidates the cache recursively below the entry. The change set is prefixed with the
      // entry's path only if a handler is actually notified.
      ManifestCache.Invalidate(entry.PresentationPath,true);
      TriggerChangeNotify(entry,NamespaceEventCode.PropertyChange,()=>cset.PrependPath(entry.PresentationPath));
      QueueEvent<NotifyChangeEvent>(new NotifyChangeEvent(entry));
    }
    public event ClientStatusEventHandler ClientStatusReported;
    void ICollectionManagerClients.Dispatch(ClientStatusEventArgs args)
    {
      Trace(Verbose,"M4579-02: collection manager client reported ["+args.StatusCode+"] ...");
      // Forwards client status to subscribers; nothing happens when there are none.
      ClientStatusReported?.Invoke(this,args);
    }
    List<PartialWrite> WriteSplit(ChangeSet cset)
    {
      var writes=new List<PartialWrite>();
      lock (_tree)
        cset.Filter(f=>{
          var result=true;
          var entry=_tree.Get(f.Path);
          if (entry!=null)
          {
            Check(entry.IsWritable,"E5015-04: collection "+entry.FileName.Quote()+" is read-only.");
            // Each slice keeps the original header but carries only that element's child elements.
            var fset=cset.CloneHeader().WithElements(f.Change.Elements);
            writes.Add(new PartialWrite {Entry=entry,ChangeSet=fset});
            result=false;
          }
          else if (f.Change.Kind.IsContainer()&&_tree.Children(f.Path).Any())
          {
            result=true;
          }
          else {throw new FileNotFoundException("E4520-19: workspace did not find a writable destination for "+f.Path.ToPath().Quote()+".");}
          return result;
        },false);
      return writes;
    }
    ChangeSet WriteApply(PartialWrite write,WriteOptions options)
    {
      var entry=write.Entry;
      // Writes through the entry's file system and then prefixes the returned paths with the mount
      // path, so results are absolute again.
      var processed=entry.FS.IO.Write(write.ChangeSet,options);
      return processed.PrependPath(entry.PresentationPath);
    }
    public ChangeSet Write(ChangeSet cset,WriteOptions options=default)
    {
      // Slices are written one after another in the order they were found. An exception from one
      // slice propagates after the earlier slices have already been written.
      var writes=WriteSplit(cset);
      var parts=writes.Select(p=>WriteApply(p,options)).ToList();
      // The merged result carries a copy of the input header and the processed elements of every
      // slice.
      var result=cset.CloneHeader().WithElements(parts.SelectMany(e=>e.Elements));
      Trace(ShowIO,"M4520-18: change-set write result:",result.ToDebugString());
      return result;
    }
    public ChangeSet Read(ReadOptions query=default)
    {
      query=query??new ReadOptions();
      ChangeSet result;
      Func<ChangeSet> getresult;
      // The read is chosen under the tree lock but runs after the lock is released. The shallowest
      // mounted node along the path wins; otherwise existing tree nodes at the path give a
      // synthesized listing, and an unknown path gives an empty change set.
      lock (_tree)
      {
        var mounted=_tree.GetResultsAlong(query.Path).Where(e=>e.Value!=null).FirstOrDefault();
        if (mounted!=null) getresult=()=>ReadCollectionEntry(mounted.Path,query,mounted.Value);
        else if (_tree.AllResults(query.Path).Any()) getresult=()=>ReadCollectionListing(query.Path,query);
        else getresult=()=>ChangeSetFactory.CreateChangeSet();
      }
      result=getresult();
      Trace(ShowIO,"R4337-19: change-set read "+query.Path.ToRootedPath().Quote()+":",query.ToDebugString(),result.ToDebugString());
      return result;
    }
    async Task<ChangeSet> IManifestSource.ReadChangeSet(string[] path)
    {
      // Reads one level below the path, including the path itself, through the event queue.
      var options=new ReadOptions(path);
      options.MaximumDepth=1;
      options.IncludeSelf=true;
      return await QueueEvent<ManifestReadEvent>(new ManifestReadEvent(options)).Task;
    }
    Task<Stream> IManifestSource.ReadContent(IEnumerable<string> argument)
    {
      // Wraps the synchronous OpenRead in a completed task.
      return Task.FromResult(OpenRead(argument));
    }
    IRepositoryBindingSource IManifestSource.GetContentRepositories(IEnumerable<string> path)
    {
      // currently this manifest cache cannot bind repositories.
      return null;
    }
    protected override void OnEnterState(StateBase snew)
    {
      base.OnEnterState(snew);
      // Runs the hook matching the state just entered; the other states need no extra action here.
      if (snew is Disposing) OnEnterDisposing();
      else if (snew is Final) OnEnterFinal();
    }
    protected virtual void OnEnterDisposing()
    {
      // Cleanup runs in the background, and its continuation queues DisposeCompletedEvent whether
      // or not the cleanup faulted.
      CleanupWork().ContinueWith(t=>QueueEvent<DisposeCompletedEvent>(new DisposeCompletedEvent()));
    }
    protected virtual void OnEnterFinal()
    {
      DORLERIACryptogramCache.RegisterHandler(this,true);
      // Releases every Dispose caller that was parked while the manager was Disposing.
      _disposewaiters.Complete(null);
    }
    void InitializeIf()
    {
      // Moves lazily from Initial to Ready on the first mount or manifest read.
      if (State is Initial) SetState(new Ready());
    }
    void ProcessDefaultSecurity(DefaultSecurityEvent e)
    {
      OnDefaultSecurityChanged();
    }
    void ProcessMount(MountEvent e)
    {
      var entry=(CollectionEntry)null;
      Exception exception=null;
      // A true value means the acquisition chain will complete the event through
      // ProcessMountCompleted; a false value means starting the mount failed, so the event is
      // completed here with the exception.
      var waste=false;
      try
      {
        InitializeIf();
        if (State is Ready)
        {
          // Gets or creates the entry for the URI. A request arriving in any state other than
          // Ready throws here and is reported as a failed mount.
          entry=GetEntry(e.CollectionURI,true);
          entry=entry.WithParameters(e.Parameters);
          // The continuations run in order: AcquireCompleted rethrows failures or places the entry
          // in the tree, then MountComplete receives the first continuation's exception, if any.
          entry.AcquireAsync(true)
            .ContinueWith(t=>AcquireCompleted(entry,t))
            .ContinueWith(t=>MountComplete(entry,e,t.Exception));
          waste=true;
        }
        else throw new InvalidOperationException("E4337-03: cannot mount in state ["+State+"].");
      }
      catch (Exception x) {Warning(true,"W4476-07: collection "+e.CollectionURI.Quote()+" mount operation failed:",x);exception=x;}
      if (waste==false)
        e.Complete(exception);
    }
    void ProcessMountCompleted(MountCompletedEvent e)
    {
      // Trigger.Result was set only if acquisition succeeded; otherwise the trigger is completed
      // with the stored exception.
      var entry=e.Trigger.Result;
      if (entry!=null)
      {
        if (entry.IsDefaultDocument)
        {
          Trace(true,"U4361-01: using default-document "+entry.PresentationPath.ToRootedPath().Quote()+".");
          SetDefaultDocument(entry.PresentationPath);
        }
        // OnMountCompleted runs on a separate task because it checks that it is not inside event
        // processing; its exception, if any, completes the caller's mount task.
        Task.Factory.StartNew(()=>OnMountCompleted(entry))
          .ContinueWith(t=>e.Trigger.Complete(t.Exception));
      }
      else e.Trigger.Complete(e.Exception??throw new ApplicationException("E4578-03: unspecified error."));
    }
    /// <summary>
    /// async void returns control to the event loop at the first await. Each record's mount queues
    /// its own MountEvent, so blocking this handler would leave those events unprocessed.
    /// </summary>
    async void ProcessMountTableInstall(MountTableInstallEvent e)
    {
      await MountTableInstallation(e);
    }
    void ProcessApplicationActivate(ApplicationActivateEvent e)
    {
      var error=(Exception)null;
      try
      {
        // The current application is always cleared first. Failures, including the Check calls in
        // ApplicationInstall, complete the event with the error.
        ApplicationDeactivate();
        var entry=OpenCollection(e.WorkspaceURI);
        if (entry!=null) ApplicationInstall(entry);
      }
      catch (Exception exception) {error=exception;}
      e.Complete(error);
    }
    void ProcessManifestRead(ManifestReadEvent e)
    {
      var error=(Exception)null;
      try
      {
        InitializeIf();
        // Read runs inside event processing; any exception is passed to the waiting manifest
        // source.
        e.Result=Read(e.Options);
      }
      catch (Exception exception) {error=exception;}
      e.Complete(error);
    }
    void ProcessNotifyChange(NotifyChangeEvent e)
    {
    }
    void ProcessUnMountCompleted(UnMountCompletedEvent e)
    {
      // The dictionary entry is removed only if this same instance is still registered under its
      // URI; otherwise the event is reported as unhandled.
      var entry=e.Entry;
      var collret=entry.CollectionURI;
      lock (_tree)
        _tree.Remove(entry.PresentationPath);
      lock (_collections)
        if (_collections.TryGetValue(collret,out var ventry)&&entry==ventry)
          _collections.Remove(collret);
        else ReportUnhandledEvent(e);
      // After the cache is invalidated, OnUnMountCompleted runs outside event processing, and the
      // entry is then disposed through the deferred worker.
      ManifestCache.Invalidate(entry.PresentationPath,true);
      Task.Factory.StartNew(()=>OnUnMountCompleted(entry))
        .ContinueWith(t=>CollectionUnload(t,entry));
    }
    void ProcessDispose(DisposeEvent e)
    {
      // In Ready, moves to Disposing and parks the event; while already Disposing, parks it as
      // well. Any other state goes straight to Final and the event completes at once, which also
      // happens if the queue refuses the event.
      var result=false;
      if (State is Ready) SetState(new Disposing());
      if (State is Disposing) result=_disposewaiters.Enqueue(e);
      else SetState(new Final());
      if (result==false)
        e.Complete(null);
    }
    void ProcessDisposeCompleted(DisposeCompletedEvent e)
    {
      // Only meaningful while Disposing; in any other state the event is reported as unhandled.
      if (State is Disposing)
        SetState(new Final());
      else
        ReportUnhandledEvent(e);
    }
    void SetDefaultSecurity(ISecurityContext security)
    {
      var initial=_defaultsecurity;
      // Setting the same reference again does nothing.
      if (security!=initial)
      {
        if (initial!=null)
        {
          if (security!=null)
            Trace(Verbose,"W4428-08: changing security "+initial.UserName.Quote()+" -> "+security.UserName.Quote()+" ...");
          else Trace(Verbose,"M4946-04: closing security "+initial.UserName.Quote()+" ...");
        }
        if (security!=null)
        {
          // Reading Certificates here creates the certificate manager and protection, so
          // SetCertificateManager and SetProtection throw afterwards.
          Certificates?.RegisterContext(security);
          Trace(Verbose||ShowSecurity,LogSeverity.Debug,"M4430-06: using security "+security.UserName.Quote()+".");
        }
        else Trace(Verbose||ShowSecurity,LogSeverity.Debug,"M4525-08: using anonymous security.");
        _defaultsecurity=security;
        // The context is also pushed to the RepositoryManager singleton, and a queued event makes
        // OnDefaultSecurityChanged run during event processing.
        RepositoryManager.Instance.DefaultSecurity=security;
        QueueEvent<DefaultSecurityEvent>(new DefaultSecurityEvent());
      }
    }
    void SetDefaultRepository(IRepositoryLocator value)
    {
      // Setting the same reference again does nothing; clearing the default repository is always
      // traced.
      if (_defaultrepository!=value)
      {
        _defaultrepository=value;
        if (_defaultrepository!=null) Trace(ShowValidation,"M4813-17: using default repository "+_defaultrepository.Location+".");
          else Trace(true,"M4813-18: default repository cleared.");
        OnDefaultRepositoryChanged();
      }
    }
    CollectionEntry GetEntry(string argumenturi,bool createif=false)
    {
      // Normalization makes different spellings of one URI share a single entry.
      var uri=CollectionUriValidator.NormalizeCollectionURI(argumenturi,false);
      var result=(CollectionEntry)null;
      var vuri=uri.ToString();
      lock (_collections)
        if (!_collections.TryGetValue(vuri,out result)&createif)
        {
          result=new CollectionFactory(this).CreateCollectionEntry(this,uri);
          _collections.Add(vuri,result);
        }
      return result;
    }
    IEnumerable<ICollectionManagerEntry> GetEntries()
    {
      // Returns a copy so callers enumerate outside the lock.
      lock (_collections) return _collections.Values.ToList();
    }
    ChangeSet ReadCollectionEntry(string[] path,ReadOptions query,CollectionEntry entry)
    {
      // Removes the mount path from the query. For example, a mount at ["a"] and a query for
      // ["a","b"] reads ["b"] from the entry.
      query=new ReadOptions(query,query.Path.Skip(path.Count()));
      ChangeSet result;
      if (entry.FS is IFileSystemProjector proj)
        result=proj.IO.Read(query);
      else if (entry is SingleFileCollectionEntry single)
        result=single.GetChangeSet();
      else throw new NotSupportedException("E4339-17: collection entry ["+entry+"] does not have a file-system.");
      return result;
    }
    ChangeSet ReadCollectionListing(string[] path,ReadOptions query)
    {
      var result=ChangeSetFactory.CreateChangeSet();
      IChangeContainer container=result;
      // A null MaximumDepth means unlimited, though only one level of tree children is ever
      // listed.
      var depth=query.MaximumDepth??Int32.MaxValue;
      if (query.IncludeSelf)
      {
        var self=
          ChangeSetFactory.Directory("$")
          .WithKind(Template.Directory);
        result.AddElement(self);
        container=self;
         // depth is from descendants.
        depth--;
      }
      if (0<=depth)
      {
        TreeResult<CollectionEntry>[] children;
        // Copies the children under the lock and builds the elements after releasing it.
        lock (_tree) children=_tree.Children(path).ToArray();
        foreach (var tresult in children)
        {
          var entry=tresult.Value;
          if (entry!=null)
          {
            // Hidden entries are left out. Null nodes appear as intermediate folders authored by
            // the default user.
            if (!entry.IsHidden)
            {
              var change=ChangeSetFactory.Directory(tresult.Path.Last())
                .WithAuthor(entry.UserName)
                .WithKind(Template.Directory);
              change.UserData=entry;
              container.AddElement(change);
            }
          }
          else
          {
            var change=ChangeSetFactory.Directory(tresult.Path.Last())
              .WithAuthor(DefaultUserName)
              .WithKind(Template.Directory);
            change.UserData="IntermediateFolder";
            container.AddElement(change);
          }
        }
      }
      return result;
    }
    void CollectionUnload(Task task,CollectionEntry entry)
    {
      // Disposal is handed to the deferred worker; the unmount task's outcome is not inspected.
      DeferredCompletionWorker.Instance
        .QueueWork(()=>entry.Dispose());
    }
    IEnumerable<Task> UnMountCollections()
    {
      Task[] result;
      CollectionEntry[] entries;
      try
      {
        // The snapshot is taken under the lock. Every entry is hidden from the tree before any
        // disposal starts, but entries stay in _collections.
        lock (_collections) entries=_collections.Values.ToArray();
        Trace(Verbose,"M4375-24: unmount projections ...");
        foreach (var entry in entries)
        {
          OnUnMountBefore(entry);
          ProjectorHide(entry);
        }
        Trace(Verbose,"M4375-24: unmount collections ...");
        // Any exception while hiding or starting disposal is logged, and no tasks are returned, so
        // cleanup finishes at once.
        result=entries.Select(e=>e.DisposeAsync()).ToArray();
      }
      catch (Exception x)
      {
        Warning(true,"E4375-23: unmounting failed.",x);
        result=new Task[0];
      }
      return result;
    }
    void ProjectorShow(
      CollectionEntry entry,
      string[] path)
    {
      // An empty path is rejected, so no entry can be mounted at the root.
      Check(path.Length!=0);
      lock (_tree)
      {
        var washere=_tree.Get(path);
        // Overwrites any different value at the path; setting the same entry again changes
        // nothing.
        if (washere!=entry)
        {
          if (washere!=null)
            Warning(false,"M4337-07: replacing "+path.ToRootedPath().Quote()+" ["+washere+"].");
          _tree.Set(path,entry);
          Trace(Verbose,"M4337-08: mounted ["+entry+"] at "+path.ToRootedPath().Quote()+".");
        }
      }
    }
    bool ProjectorHide(CollectionEntry entry)
    {
      var result=false;
      var path=entry.PresentationPath;
      lock (_tree)
        if (_tree.Get(path)==entry)
        {
          _tree.Set(path,null);
          result=true;
        }
      return result;
    }
    void SetDefaultDocument(IEnumerable<string> path)
    {
      // Stores a copy of the path as an array.
      _defaultdocument=path.ToArray();
      Trace(Verbose,"M4424-19: using default document "+DefaultDocument.ToRootedPath().Quote()+".");
    }
    /* BEGIN LOCKING */
    /// <summary>Acquires a lock on the specified object.</summary>
    /// <param name="path">Absolute path of the object to lock.</param>
    /// <param name="parameters">Lock parameters.</param>
    /// <returns>A lock waiter.</returns>
    public ILockWaiter Lock(IEnumerable<string> path,LockParameters parameters)
    {
      // Creates the lock entry if needed; Unlock, GetLockEntry and SetDeleted do not create one.
      var result=LM.GetEntry(path,true).GetWaiter(parameters);
      return result;
    }
    /// <summary>Releases a lock on the specified object using the specified token.</summary>
    /// <param name="path">Absolute path of the object to unlock.</param>
    /// <param name="token">Acquired-lock token.</param>
    public void Unlock(IEnumerable<string> path,string token)
    {
      // Releasing on a path with no lock entry does nothing.
      LM.GetEntry(path,false)?.Release(token);
    }
    /// <summary>Indicates that the specified object has been deleted.</summary>
    /// <param name="path">Path to object that was deleted.</param>
    public void SetDeleted(IEnumerable<string> path)
    {
      LM.SetDeleted(path);
    }
    /// <summary>Finds the lock entry of the specified object in the tree.</summary>
    /// <param name="path">Path to the object.</param>
    /// <returns>The lock entry or null if there wasn't one found.</returns>
    public ILockEntry GetLockEntry(IEnumerable<string> path)
    {
      return LM.GetEntry(path,false);
    }
    /// <summary>Enumerates all lock entries.</summary>
    /// <returns>All lock entries. Empty enumeration if none was found.</returns>
    public IEnumerable<ILockEntry> GetLockEntries()
    {
      return LM.GetAllEntries();
    }
    /// <summary>Checks if the specified token is in the store of acquired locks.</summary>
    /// <param name="token">Token of an acquired lock to find.</param>
    /// <returns>True if a registered lock with the given token was found, false otherwise.</returns>
    public bool IsLockAcquired(string token)
    {
      return LM.IsLockAcquired(token);
    }
    /* END LOCKING */
    protected virtual void OnMountCompleted(ICollectionManagerEntry entry)
    {
      // Must run outside event processing. The manifest cache is invalidated non-recursively for
      // the path and every ancestor; for example, ["a","b"] invalidates ["a","b"], ["a"] and the
      // root.
      Check(IsProcessing==false);
      var last=entry.PresentationPath.Length;
      while (0<=last)
      {
        ManifestCache.Invalidate(entry.PresentationPath.Take(last),false);
        last--;
      }
      TriggerChangeNotify(entry,NamespaceEventCode.Mount);
    }
    protected virtual void OnUnMountBefore(ICollectionManagerEntry entry)
    {
    }
    protected virtual void OnUnMountCompleted(ICollectionManagerEntry entry)
    {
      Check(IsProcessing==false);
      // Invalidates only the parent path; for example, ["a","b"] invalidates ["a"].
      ManifestCache.Invalidate(entry.PresentationPath.Reverse().Skip(1).Reverse(),false);
      TriggerChangeNotify(entry,NamespaceEventCode.UnMount);
    }
    protected virtual void OnDefaultSecurityChanged()
    {
    }
    protected virtual void OnDefaultRepositoryChanged()
    {
    }
    /* BEGIN CHANGE NOTIFICATIONS */
    protected void TriggerChangeNotify(
      ICollectionManagerEntry entry,
      NamespaceEventCode code,
      Func<ChangeSet> getcset=default)
    {
      var cset=(ChangeSet)null;
      var eargs=(NamespaceEventArgs)null;
      var ehandler=(NamespaceEventHandler)null;
      // With no subscribers or a null entry nothing happens, and getcset is never evaluated.
      lock (_notifylock) ehandler=_notifyhandlers;
      if (ehandler!=null&&entry!=null)
      {
        if (getcset!=null)
        {
          cset=getcset();
          // With a change set, the notification path is the common prefix of its elements; without
          // one it is a container path taken from the entry's presentation path.
          eargs=new NamespaceEventArgs(code,cset,cset.GetCommonPrefixPath());
        }
        else
        {
          var path=PathBuilder.GetContainerPathElements(entry.PresentationPath,1);
          eargs=new NamespaceEventArgs(code,path,(Change)null,(AttributeName)null);
        }
        Trace(ShowChangeNotify,"M4977-03: notify "+entry.FileName.Quote()+":",eargs.GetNotificationPath().ToSeparatorList("\n"));
        ehandler(this,eargs);
      }
    }
    /* END CHANGE NOTIFICATIONS */
    void MountComplete(CollectionEntry entry,MountEvent e,Exception error)
    {
      // Runs on a thread-pool thread and hands the result back to event processing by queueing an
      // event.
      if (error==null)
        e.Result=entry;
      QueueEvent<MountCompletedEvent>(new MountCompletedEvent(e,error));
    }
    CollectionEntry AcquireCompleted(CollectionEntry entry,Task<IFileSystemProjector> task)
    {
      /* NOTE this event is handled on an arbitrary ThreadPool thread so task-returns */
      /* are not appropriate. */
      Exception exception=task.Exception;
      // Failures are rethrown so the next continuation sees them. FileNotFoundException and
      // ProtectionKeyUnavailableException pass through with their stack; anything else is wrapped
      // with the URI and, when present, the master repository location.
      if (exception!=null)
      {
        exception=exception.PruneToSignificant();
        if (exception is FileNotFoundException) throw exception.PreserveStackTrace();
        else if (exception is ProtectionKeyUnavailableException) throw exception.PreserveStackTrace();
        else throw new CollectionMountException("E4401-01: DORLERIA collection "+entry.CollectionURI.Quote()+(entry.MasterRepository!=null?" at "+entry.MasterRepository.Location.Quote():"")+" acquisition failed.",exception);
      }
      // Only a successful acquisition makes the entry visible in the tree.
      ProjectorShow(entry,entry.PresentationPath);
      return entry;
    }
    /* BEGIN INSTALL */
    async Task MountTableInstallation(MountTableInstallEvent e)
    {
      var error=(Exception)null;
      var results=(MountTableResult[])null;
      var tables=e.Parameters;
      // Records from all tables are flattened and mounted one at a time, each awaited before the
      // next.
      var records=e.Parameters.SelectMany(u=>u.Records).ToArray();
      var duration=Stopwatch.StartNew();
      try
      {
        Trace(ShowMount,"M4956-03: installing mount table with "+records.Length+" record(s) ...");
        var installed=new List<MountTableResult>();
        foreach (var record in records)
          installed.Add(await MountRecordInstallation(record));
        // MountRecordInstallation catches its own errors, so each record normally gets a result.
        // An error escaping the loop leaves an empty result array and completes the event with
        // that error.
        results=installed.ToArray();
      }
      catch (Exception ex) {Warning(true,"W4935-08: mount table installation error: "+ex.Message,ex);error=ex;}
      Trace(ShowMount,"M4956-04: installed mount table including "+records.Length+" record(s) in "+duration.Elapsed.TotalSeconds.ToString("0.000")+"s.");
      e.Result=results??new MountTableResult[0];
      e.Complete(error);
    }
    async Task<MountTableResult> MountRecordInstallation(MountTableRecord record)
    {
      Trace(Verbose,"M4373-20: mount "+record.MountPath.Quote()+" install record:",record.ToDebugString());
      var result=new MountTableResult();
      result.CollectionURI=record.CollectionURI;
      ICollectionManagerEntry entry;
      var mparam=default(CollectionMountParameters);
      try
      {
        // Each mount is persistent and uses the current default security. Non-remote repositories
        // make Mount throw, and that is recorded as this record's error.
        mparam=new CollectionMountParameters {
          MountPath=record.MountPath,
          Security=DefaultSecurity,
          Repositories=record.Repositories,
          IsPersistent=true
        };
        entry=await Mount(record.CollectionURI,mparam);
        // On success the result reports the entry's FileName as the mount path.
        result.MountPath=entry.FileName;
      }
      catch (Exception ex)
      {
        ex=ex.PruneToSignificant();
        Error(true,"W4351-09: mount "+record.CollectionURI.Quote()+" error:",ex);
        result.Error=ex;
      }
      return result;
    }
    /* END INSTALL */
    async Task CollectionUnMounted(Task task,CollectionEntry entry)
    {
      Trace(Verbose,"M4521-09: unmount collection "+entry.FileName.Quote()+" ...");
      // Passes the unmount task's exception along and awaits the handler's completion.
      await QueueEvent<UnMountCompletedEvent>(new UnMountCompletedEvent(entry,task.Exception)).Task;
    }
    bool IsValidEntry(CollectionEntry entry)
    {
      // Checks whether the entry is still registered, comparing against every value in the
      // dictionary.
      lock (_collections)
        return _collections.ContainsValue(entry);
    }
    /* BEGIN DISPOSE */
    async Task CleanupWork()
    {
      Trace(Verbose,"M4620-02: collecting object to dispose ...");
      // Waits for every collected task; a faulted task makes this task fault, which
      // OnEnterDisposing's continuation tolerates.
      var tasks=CleanupCollectTasks().ToArray();
      Trace(Verbose,"M4620-02: cleanup wait for "+tasks.Length+" task(s) ...");
      await Task.WhenAll(tasks);
      Trace(Verbose,"M4620-02: cleanup completed.");
    }
    /// <summary>Pilfers disposable objects for cleanup.</summary>
    /// <remarks>Implemented by deriving objects.</remarks>
    /// <returns>Enumeration of tasks that complete when the object completes with disposal.</returns>
    protected virtual IEnumerable<Task> CleanupCollectTasks()
    {
      // By default cleanup means unmounting every registered collection.
      return UnMountCollections();
    }
    /* END DISPOSE */
    /* BEGIN APPLICATION DISCOVERY */
    void ApplicationInstall(ICollectionManagerEntry entry)
    {
      // Requires that no application is active and that the entry has a manifest; otherwise Check
      // throws.
      Check(ActiveApplication==null);
      Check(entry.Manifest!=null);
      var manifest=entry.Manifest;
      var mured=manifest.MainContentURI;
      if (mured!=null)
      {
        // The main content URI is taken relative to the entry's FileName; for example, "apps/x"
        // and "index.html" give the path parsed from "apps/x/index.html".
        SetDefaultDocument(PathBuilder.Parse(entry.FileName+"/"+mured));
      }
      Trace(Verbose,"M4424-16: application "+manifest.DisplayName.Quote()+" version "+manifest.GetPropertyText("Version")+" activated.",manifest.ToDebugString());
      ActiveApplication=entry;
    }
    void ApplicationDeactivate()
    {
      var app=ActiveApplication;
      // Only clears the active application; the default document keeps its value.
      if (app!=null)
      {
        ActiveApplication=null;
      }
    }
    async Task<IPublicationProtection> ICryptogramHandler.TryDecrypt(CryptogramSource source)
    {
      IPublicationProtection result=null;
      var ctx=DefaultSecurity;
      // Without a default security context the result is null and a warning is traced. Otherwise
      // the protection is returned after Pull even if it is not available.
      if (ctx!=null)
      {
        result=DORLERIASecurityOperations.CreatePublicationProtection(DefaultSecurity);
        await result.Pull(source);
      }
      Trace(result==null,result==null?LogSeverity.Warning:LogSeverity.Debug,"R5000-03: @TryDecrypt "+source.ContentKey.To20String()+" -> "+(result!=null&&result.IsAvailable?"available":"not available"));
      return result;
    }
    void SetCertificateManager(ICertificateManager value)
    {
      // Each setter works only before its lazy value is created and throws afterwards, because the
      // value is already fixed.
      if (_certificatemanager.IsValueCreated)
        throw new InvalidOperationException("E4504-04: certificate manager already created.");
      _givencertificatemanager=value;
    }
    void SetProtection(IAONProtectionService value)
    {
      if (_protection.IsValueCreated)
        throw new InvalidOperationException("E4503-07: protection was already evaluated.");
      _customprotection=value;
    }
    void SetTrust(ITrustMonitor value)
    {
      if (_trust.IsValueCreated)
        throw new InvalidOperationException("E4516-14: trust was already created.");
      _giventrust=value;
    }
    /* END PARAMETRIZATION */
  }
}
