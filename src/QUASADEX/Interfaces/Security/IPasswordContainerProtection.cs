/*
 * Declares a password container protection interface whose calls chain through WithActor.
 */
using Common;

using PasswordCipher = System.Object;
using ProtectionControl = System.Object;

namespace QUASADEX.Interfaces.Security {
  public interface IPasswordContainerProtection {
    IPasswordContainerProtection WithActor( object argument );

    ProtectionControl ProtectionControl( PasswordCipher container, object action );
  }
}
