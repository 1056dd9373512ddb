/*
 * Declares the TrustReason codes.
 */
using Common;

namespace QUASADEX.Trust {
  public enum
  TrustReason {

    Unspecified,

    /// <summary>
    /// The explicit value restarts numbering, so IncompatibleIntent is 15002 and
    /// UnsupportedStatement is 15003.
    /// </summary>
    UnsupportedIntentTrust = 15001,

    IncompatibleIntent,

    UnsupportedStatement,
  }
}
