/*
 * Maps identity conditions onto the freshness check and lets QueryPrincipal pass the actor only
 * while the handle's State is Accepted.
 */
using Common;
using Security;

namespace QUASADEX.Security.Principals
{
  using QUASADEX.Commands.Identity;
  using QUASADEX.Interfaces;
  using Extensions;

  public abstract class PrincipalHandle050Conditions : PrincipalHandle040Information
  {
    public PrincipalHandle050Conditions(IExecutionTarget target) : base(target)
    {
    }

    /// <summary>
    /// Traffic needs a fresh identity, and a session owner is accepted even when stale, with a
    /// warning. Any other condition is warned about and returns false.
    /// </summary>
    public override bool CheckCondition(IdentityCondition condition)
    {
      ValidateEventProcessing(false);

      bool result;

      switch (condition)
      {

      case IdentityIsGoodForTraffic _:
        result = RequireFreshness();
        break;

      case IdentityIsGoodForSessionOwner _:
        result = RequireFreshness();

        if (result == false)
        {
          Warning($"W2020-55: identity {QualifiedName.Quote()} is not fresh, proceed anyway.");
          result = true;
        }

        break;

      default:
        Warning($"W2184-09: principal condition [{condition}] is not supported.");
        result = false;
        break;
      }

      return result;
    }

    protected override bool RequireFreshness()
    {
      return IsFresh;
    }

    protected override bool ShouldResolve(ref ISecurityPrincipal actor)
    {
      return State is Accepted;
    }
  }
}
