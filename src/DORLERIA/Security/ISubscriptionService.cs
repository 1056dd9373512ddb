/*
 * Registers a manifest asynchronously from parameters, returning a subscription result.
 */
using System.Threading.Tasks;
using Security.Context;
using DORLERIA.Security.Data;

namespace DORLERIA.Security {
  public interface ISubscriptionService {
    Task<SubscriptionResult> RegisterManifest(SubscriptionParameters parameters);
    }
  }
