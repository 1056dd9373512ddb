/*
 * Declares a password container that is identified by a URI and searched with a
 * PasswordSearchArgument.
 */
using System.Collections.Generic;

using Common;

using QUASADEX.Commands.Security.Passwords;
using QUASADEX.Commands.Security.Credentials;

namespace QUASADEX.Interfaces.Security {
  public interface
  IPasswordContainer {
    string URI {
      get;
    }

    IEnumerable<PasswordSearchResult> Search( PasswordSearchArgument argument );
  }
}
