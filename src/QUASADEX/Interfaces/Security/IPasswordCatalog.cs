/*
 * IPasswordCatalog adds credential enumeration to a searchable password container.
 * IXmlPasswordContainer extends it with loading, saving to a local file and password protection.
 */
using System.Collections.Generic;

using Common;

using QUASADEX.Commands.Security.Passwords;
using QUASADEX.Commands.Security.Credentials;

namespace QUASADEX.Interfaces.Security {
  public interface IPasswordCatalog : IPasswordContainer {
    IEnumerable<CredentialResult> EnumerateCredentials();
  }

  public interface
  IXmlPasswordContainer : IPasswordCatalog {
    /// <summary>
    /// The uri is optional and defaults to null.
    /// </summary>
    void Load( object argument, string uri = null );

    void SaveToLocalFile( string filename );

    /// <summary>
    /// Reports its outcome as a bool.
    /// </summary>
    bool ProtectPasswords();
  }
}
