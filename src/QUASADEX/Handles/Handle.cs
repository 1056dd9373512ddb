/*
 * Base for reference-counted objects registered with an execution target. The constructor requires
 * the target to implement IExecutionTargetHandles and takes the handle's ID from it. AddRef and
 * Close move the count held in HandleReferences. When References.Close returns true, Closing runs
 * and the handle is released from the target. Closing closes every dependency, each of which took
 * one AddRef when HandleDependencyCollection added it, then disposes captured objects.
 * AttachObject feeds those lists and a separate visible attachment set, all guarded by the shared
 * Lock.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;

using Common;
using QUASADEX.Attributes;
using QUASADEX.Commands.Session;
using QUASADEX.Interfaces;
using QUASADEX.StereoTypes;

namespace QUASADEX.Handles
{
#pragma warning disable CS0169

  [HtmlConverter( "HandleToHtmlConverter" )]
  [ObjectDebugCompact]
  public abstract class Handle
    : IHandleObject,
      IKnowImAnAsset,
      IAmConstructive
  {
    public abstract StereoType GetKind();
 

    protected HandleDependencyCollection Dependencies { get; }

    readonly object _lockobj = new object ();

    public long ID { get; }

    public bool IsClosed => References.IsClosed;

    protected virtual string LocalURI => "quasadex:handle:" + ID.ToString();

    protected object Lock => _lockobj;

    public IExecutionTarget Target => TargetHandles;

    protected IExecutionTargetHandles TargetHandles { get; }

    dynamic _command = null;


    public int RefCount => References.Count;

    protected HandleReferences References { get; }

    //=========================================================================

    public Handle( IExecutionTarget et )
    {
      // A null target and a target lacking IExecutionTargetHandles both end in
      // ArgumentNullException.
      TargetHandles = et as IExecutionTargetHandles
          ?? throw new ArgumentNullException();

      Dependencies = new HandleDependencyCollection();
      References = new HandleReferences(this);

      // GetHandle receives this while ID is still 0 and before any derived constructor body has
      // run, so the target must not rely on subclass state during that call.
      ID   = TargetHandles.GetHandle( this );
		}

    public Handle(IHandle other)
      : this(other.Target)
    {
      if(other.IsClosed)
        throw new ArgumentException("E2159-03: cannot create a handle depending on a closed handle.");

      // The dependency takes one AddRef on other. It is matched by a Close when this handle closes
      // or the dependency is removed.
      AddDependOn(other);
    }


    protected virtual bool ShowReferences => false;

    /// <summary>
    /// Outside DEBUG builds the calls vanish along with their arguments, so the string
    /// concatenations at the call sites cost nothing. Inside DEBUG, output also needs
    /// ShowReferences overridden to true.
    /// </summary>
    [Conditional( "DEBUG" )]
    protected void TraceReferences( string message, object data = null )
    {
      if( ShowReferences )
      {
        Common.Log.CreateDebug()
                .WithHeader("[{0,-30}] {1}", this, message)
                .WithStackTrace()
                .WithData( data )
                .Submit();
      }
    }

    public override string ToString()
      => GetType().Name + "(" +
          Target.TargetIdentifier.Data.To7String() + ", " +
          ID.ToString() + ")";


    //=====================================================================
    // Remote Support

    public virtual ObjectState GetObjectState() => ObjectState.present;


    //=====================================================================
    // Requests
    public SessionHandleDescriptor GetHandleDescriptor()
    {
      var hd = new SessionHandleDescriptor();

      hd.ID         = this.ID;
      hd.DisplayName   = this.BuildDisplayName();
      // Records the Type of a freshly built GetKind() instance, not the instance itself.
      hd.StereoType = GetKind().GetType();
      hd.RuntimeType = GetType();
      hd.RefCount = RefCount;
      // URI is null unless the concrete handle implements IObjectWithURI.
      hd.URI = ( this as IObjectWithURI )?.URI;
      hd.State = GetObjectState();

      return hd;
    }

    public virtual void AddRef()
    {
      References.AddRef();
      TraceReferences ( "addref " + References.Count + ":" );
    }

    public virtual void Close()
    {
        // Only a true result from References.Close tears the handle down; any other result just
        // traces the remaining count.
        if ( References.Close () )
        {
            TraceReferences ( "close." );
            // Closing runs before ReleaseHandle, so dependencies and captured disposables are torn
            // down while the handle is still in the target's table.
            Closing ();

            TargetHandles.ReleaseHandle ( this );
              // idempotent call - only closes the handle once, and releases it from the handle table.
        }
        else
        {
          TraceReferences ( "release " + References.Count + ":" );
        }
    }


    /// <summary>
    /// adds a dependency, should try and avoid circular dependencies.
    /// </summary>
    public void AddDependOn ( object other )
    {
      // Non-handle objects are logged and ignored, and null is ignored silently. Adding the same
      // handle twice takes only one reference.
      Dependencies.Add(other);
    }

    public void RemoveDependOn(object other)
    {
      // Closes other only if it was a recorded dependency, so removing twice or removing an
      // unknown object changes nothing.
      Dependencies.Remove(other);
    }

    public IEnumerable<object> QueryDependencies() => Dependencies.Query();

    /// <summary>
    /// Closes the current dependencies at once. The collection stays usable, so later AddDependOn
    /// calls work as before.
    /// </summary>
    protected void ClearDependencies() => Dependencies.Close();

    //=====================================================================
    // IKnowImAnAsset



    public virtual void BecomeAnAsset( IExecutionTarget et, IAssetIdentifier id, int sequence )
    {
      // Reports only when the passed target, which need not be this handle's Target, implements
      // IExecutionTargetConstructive.
      if( et is IExecutionTargetConstructive constructive)
        constructive.ReportAssetAssignment( id, ID );
    }

    public virtual void NoLongerAnAsset( IExecutionTarget target, IAssetIdentifier id, long sequence )
    {
    }

    //=====================================================================
    // Common methods

    public string GetDisplayName( IExecutionContext ec = null ) => BuildDisplayName()?.ToString () ?? this.ToString ();

    //=====================================================================
    protected virtual void Closing()
    {
      // Dependencies close outside Lock, under their own lock. The dispose list is detached under
      // Lock and disposed after Lock is released, so Dispose never runs under Lock and a repeated
      // Closing finds null and disposes nothing again.
      IEnumerable<IDisposable> capture = null;

      Dependencies.Close();

      lock( Lock )
      {
        if( _disposelist != null )
        {
          capture = _disposelist;
          _disposelist = null;
        }
      }

      if( capture != null )
        foreach ( var i in capture )
          i.Dispose();
    }

    protected virtual dynamic BuildDisplayName() => ToString();

    //=====================================================================
    // Object attachments

    HashSet<object> _attachments;
    /// <summary>
    /// Created lazily by a capturing AttachObject; null means nothing has been captured.
    /// </summary>
    HashSet<IDisposable>   _disposelist;

    public dynamic ConstructiveCommand
    {
      get { return _command; }
      set { _command = value; }
    }




    public IEnumerable<object> Attachments
    {
      get
      {
        lock( Lock )
        {
            // A copy is returned so callers may enumerate while others attach or detach; with no
            // attachments it is an empty array.
            return _attachments == null ? new object [ 0 ] : _attachments.ToList ();
          // lock prevents removedetach / addattach operation from interfering with validation of other items
        }
          
      }
    }

    /// <summary>
    /// Capture and visible are independent flags and may be combined; with neither, the call does
    /// nothing. Capture sends an IHandle to Dependencies even when it is also IDisposable, sends
    /// other disposables to the dispose list, and throws for anything else. It runs before the
    /// visible step, so a rejected object is not made visible either.
    /// </summary>
    public void AttachObject(object argument, HandleAttachOption options)
    {
      // Both sides are typed object, so this compares references.
      if( argument == (object) this )
        throw new InvalidOperationException( "E2162-01: cannot attach object to itself." );

      lock( Lock )
      {
        if( ( options & HandleAttachOption.capture ) != 0 )
        {
          if( argument is IHandle)
            AddDependOn(argument);
          else if(argument is IDisposable)
          {
            _disposelist = _disposelist ??new HashSet<IDisposable>();
            _disposelist.Add((IDisposable) argument);
          }
          else
            throw new ArgumentException("E2438-08: handle attach capture " +
              "requires handle or disposable.");
        }

        if( ( options & HandleAttachOption.visible ) != 0 )
        {
          _attachments = _attachments ?? new HashSet<object>();

          if(!_attachments.Contains(argument))
          {
            // The hook runs under Lock and only on the first visible attach of an object; if it
            // throws, the object is not added.
            OnAttachObjectBefore( argument );
            _attachments.Add( argument );
          }
        }
      }
    }

    protected virtual void OnAttachObjectBefore(object argument)
    {
    }


    public void DetachObject( object o )
    {
      // The veto hook runs outside Lock. Detaching touches only the visible set, so a captured
      // dependency or disposable stays captured.
      if( OnDetachObject(o))
      {
        lock(Lock)
          if(_attachments != null)
          {
            _attachments.Remove(o);
          }
      }
      else
      {
      }
    }

    /// <summary>
    /// Returns true if OK the to detach
    /// </summary>
    protected virtual bool OnDetachObject(object o) => true;
  }

  /// <summary>
  /// Uses its own lock, separate from the owning handle's Lock, and calls AddRef and Close on
  /// dependencies only after releasing it.
  /// </summary>
  public class HandleDependencyCollection
  {
    readonly object _lockobj = new object();
    readonly HashSet<IHandle>  _dependencies = new HashSet<IHandle>();

    public void Add( object other )
    {
      bool isnew;

      if(other is IHandle handle)
      {
        lock(_lockobj)
          isnew = _dependencies.Add(handle);

        if(isnew)
          handle.AddRef();
      }
      else if(other != null)
        Log.Warning("W2169-05: unable to depend on [{0}], not an [IHandle], ignored.",
          other);
    }

    public void Remove(object other)
    {
      var handle = other as IHandle;

      lock(_lockobj)
      {
        if(handle != null)
          if(!_dependencies.Remove(handle))
            handle = null;
      }

      if(handle == null)
        return;

      handle.Close();
    }

    public void Close()
    {
      IEnumerable<IHandle> capture;

      lock(_lockobj)
      {
        // Snapshot and clear under the lock, then close outside it; a second Close finds an empty
        // set.
        capture = _dependencies.ToList();
        _dependencies.Clear();
      }

      foreach(var h in capture)
        h.Close();
    }

    public IEnumerable<object> Query()
    {
      lock(_lockobj)
        return _dependencies.ToList();
    }
  }

  public static class HandleNumberGenerator
  {
    static long _current;

    /// <summary>
    /// Atomic, so concurrent callers each get a distinct value; the first call returns 1.
    /// </summary>
    public static long AllocateID() => Interlocked.Increment(ref _current);
  }

#pragma warning restore CS0169
}
