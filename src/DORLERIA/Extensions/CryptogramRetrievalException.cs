using System;
using Common;

namespace DORLERIA.Extensions
{
  /// <summary>
  /// Exception type that is thrown when a cryptogram cannot be retrieved.
  /// </summary>
  public class CryptogramRetrievalException : Exception
  {
    public CryptogramRetrievalException()
    {
    }

    public CryptogramRetrievalException( string message )
      : base( message )
    {
    }

    public CryptogramRetrievalException( string message, Exception inner )
      : base( message, inner )
    {
    }
  }
}
// EOF
