/*
 * Bundles flags for running a command. Each static preset returns a new instance on every access,
 * so callers may change their copy freely. Clone and WithParentOptions make shallow copies; the
 * latter also takes the two session objects from a parent.
 */
#region

using System;

using Common;

#endregion

namespace QUASADEX.Interfaces
{
  public class ExecutionOptions
  {
    /// <summary>
    /// WantException and WrapResult both derive from IsRemoteClient, so exactly one of them is
    /// true. A local caller gets exceptions, and a remote one gets wrapped results.
    /// </summary>
    public bool WantException => ! IsRemoteClient;

    public bool WrapResult => IsRemoteClient;


    /// <summary>
    /// Defaults: CaptureResults and WantLog are true, and every other field is false or null.
    /// </summary>
    public bool CaptureResults = true;
    public ICallerIdentitySource CallerIdentity;
    public bool ForceExport = false;
    public bool DisableExport = false;
    public bool IncludeCommandLog = false;
    public bool IsNestedCall = false;
    public bool IsRemoteClient = false;
    public bool IsSupervisor = false;
    public bool IsTableViewSupported = false;
    public bool NoDomainWait = false;
    public object RemoteSession = null;
    public object UserSession = null;
    public bool UseTargetStack = false;
    public bool WantLog = true;

    /// <summary>
    /// Shows ExecutionOptions(S) for a supervisor and ExecutionOptions( ) otherwise. Through
    /// GetType, a subclass shows its own name.
    /// </summary>
    public override string ToString() => GetType().Name + "(" + ( IsSupervisor ? "S" : " " ) + ")";

    /// <summary>
    /// Each preset starts from the field defaults and changes only the listed fields. For example,
    /// Network sets IsRemoteClient true, so WrapResult is true and WantException false, with
    /// CaptureResults false and IsSupervisor left false.
    /// </summary>
    public static ExecutionOptions NoCapture => new ExecutionOptions
                                                {
                                                  CaptureResults = false
                                                };

    public static ExecutionOptions NestedCall => new ExecutionOptions
                                                  {
                                                    IsNestedCall = true
                                                  };


    public static ExecutionOptions Console => new ExecutionOptions
                                              {
                                                IsRemoteClient  = true,
                                                UseTargetStack  = true,
                                                IsSupervisor    = true
                                              };


    public static ExecutionOptions Setup => new ExecutionOptions
                                            {
                                              IsRemoteClient  = false,
                                              IsSupervisor    = true,
                                              CaptureResults  = false
                                            };

    public static ExecutionOptions Network => new ExecutionOptions
                                              {
                                                IsRemoteClient  = true,
                                                UseTargetStack  = false,
                                                CaptureResults  = false
                                              };

    public static ExecutionOptions InteractiveNetwork => new ExecutionOptions
                                                          {
                                                            IsRemoteClient  = true,
                                                            UseTargetStack  = true,
                                                            CaptureResults  = false
                                                          };

    public static ExecutionOptions URL => new ExecutionOptions
                                          {
                                            IsRemoteClient  = false,
                                            UseTargetStack  = false
                                          };

    public static ExecutionOptions Testing => new ExecutionOptions
                                              {
                                                IsRemoteClient  = false,
                                                UseTargetStack  = true,
                                                IsSupervisor    = true,
                                                CaptureResults  = false
                                              };


    /// <summary>
    /// MemberwiseClone is shallow, so CallerIdentity, RemoteSession and UserSession stay shared
    /// with the original.
    /// </summary>
    public ExecutionOptions Clone()
    {
      return (ExecutionOptions) MemberwiseClone();
    }

    /// <summary>
    /// Keeps this object's flags and CallerIdentity and overwrites only the two sessions. Because
    /// existing is dereferenced, it must not be null.
    /// </summary>
    public ExecutionOptions WithParentOptions( ExecutionOptions existing )
    {
      var o = (ExecutionOptions) MemberwiseClone();

      o.RemoteSession  = existing.RemoteSession;
      o.UserSession    = existing.UserSession;

      return o;
    }
  }
}
