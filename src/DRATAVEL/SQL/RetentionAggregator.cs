using System.Collections.Generic;
using System.Linq;

using Common;

using DRATAVEL.Converters;
using DRATAVEL.Data;
using DRATAVEL.Security;

namespace DRATAVEL.SQL
{
  /// <summary>
  /// Will aggregate existing and requested retention activations into the effective changes.
  /// </summary>
  public class RetentionAggregator
  {
    /// <summary>
    /// Will aggregate retention policies to comply specifications.
    /// </summary>
    /// <param name="existing">Existing activations.</param>
    /// <param name="requested">The requested activations.</param>
    /// <param name="ticket">Issuing authorization ticket.</param>
    /// <param name="defaultaction">The default action when policy rows are null-ed.</param>
    /// <returns>Returns the effective activations.</returns>
    public static IEnumerable<RetentionParameters> Aggregate(
      IEnumerable<RetentionStatus> existing,
      IEnumerable<RetentionParameters> requested,
      IAuthorizationTicket ticket,
      RetentionAction defaultaction)
    {
      // ToDictionary throws on a duplicate PolicyName among existing activations. A status read
      // from the database carries its owner and storage group, from which the name is built.
      Dictionary<string, RetentionStatus> existingsmap =
        existing.ToDictionary(e => e.PolicyName ?? PolicyNameConverter.BuildPolicyName(e.PolicyOwner, e.StorageGroup));
      List<RetentionParameters> aggregate =
        new List<RetentionParameters>();

      // Add standards in case lacking: with no request the user's standard policy is activated;
      // requested rows without an action get the default action.
      requested = ValidateParameters(requested, ticket, requested != null && requested.Any() ? defaultaction : RetentionAction.Activate);

      // Only state changes are emitted: a deactivation for a policy that exists, or an activation
      // for one that does not. For example, existing {A}, requested A:Activate, B:Activate,
      // A:Deactivate yields B:Activate and A:Deactivate.
      foreach (RetentionParameters requestedparams in requested)
      {
        // ReSharper disable once InconsistentNaming
        RetentionAction action = requestedparams.ActionCode == 0
          ? defaultaction
          : requestedparams.ActionCode;

        if (existingsmap.TryGetValue(requestedparams.PolicyName, out RetentionStatus status))
        {
          if (action == RetentionAction.Deactivate)
          {
            // The action is written back into the requested object, so the caller's parameter
            // instance is changed.
            requestedparams.ActionCode = action;
            aggregate.Add(requestedparams);
          }
        }
        else
        {
          if (action != RetentionAction.Deactivate)
          {
            requestedparams.ActionCode = action;
            aggregate.Add(requestedparams);
          }
        }
      }
      return aggregate;
    }

    /// <summary>
    /// Will validate requested policy names sanity.
    /// </summary>
    /// <param name="requested">The requested parameters.</param>
    /// <param name="ticket">Issuing authorization ticket.</param>
    /// <param name="action">Optional action to use, defaults to activate.</param>
    /// <returns>Returns resulting parameters.</returns>
    public static IEnumerable<RetentionParameters> ValidateParameters(
      IEnumerable<RetentionParameters> requested,
      IAuthorizationTicket ticket,
      RetentionAction action = RetentionAction.Activate)
    {
      // Count() enumerates the sequence once here and again below, so a sequence that can only be
      // read once will be empty on the second pass.
      if (requested == null || requested.Count() == 0)
      {
        // Convenience: active "standard" for the user global group.
        yield return new RetentionParameters()
        {
          PolicyName = PolicyNameConverter.BuildPolicyName(ticket.UserName, null),
          ActionCode = action
        };
      }
      else
      {
        // Guarantees that policies have sane combinations
        foreach (RetentionParameters parameter in requested)
        {
          // The name is parsed and rebuilt so each result has the canonical owner/group form for
          // this user; a new object is yielded and the input is left unchanged.
          PolicyNameConverter.ExtractPolicyName(ticket.UserName, parameter.PolicyName, out string owner, out string group);
          yield return new RetentionParameters()
          {
            PolicyName = PolicyNameConverter.BuildPolicyName(owner, group),
            ActionCode = parameter.ActionCode == RetentionAction.Undefined ? action : parameter.ActionCode
          };
        }
      }
    }
  }
}
