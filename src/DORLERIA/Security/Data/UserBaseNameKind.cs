/*
 * Kinds of user base name; Invalid is zero and therefore the default.
 */
namespace DORLERIA.Security.Data {
  public enum UserBaseNameKind {
    Invalid,
    EmailName,
    HostName,
    Identifier,
    }
  }
