/*
 * Success messages are written only while the principal trace flag is enabled, and they are
 * prefixed with the handle's string form in brackets.
 */
namespace QUASADEX.Security.Principals
{
  using QUASADEX.Interfaces;
  using Diagnostics;

  public abstract class PrincipalHandle070Logging: PrincipalHandle060Workspace
  {
    public PrincipalHandle070Logging(IExecutionTarget target) : base(target)
    {
    }

    protected override void Success(string format, params object[] args)
    {
      if (Common.ClassTrace.IsTraceEnabled(typeof(PrincipalHandleTraceFlag)))
      {
        Common.Log.Success("[" + this + "] " + format, args);
      }
    }
  }
}
