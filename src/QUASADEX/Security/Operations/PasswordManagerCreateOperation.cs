/*
 * Creates a password manager bound to a key-store collection and a principal. The builder methods
 * store raw, unconverted arguments in a private Parameters object. Execute validates and converts
 * them, creates the manager through the object factory, applies the activation settings and
 * attaches the manager to the principal. Each run is journaled: a log template is rewritten for
 * success or failure and always handed to EndJournal. Any failure is rethrown as an
 * ApplicationException that carries the original error.
 */
using System;

namespace QUASADEX.Security.Operations
{
  using Common;
  using QUASADEX;
  using QUASADEX.Interfaces;
  using QUASADEX.Commands;
  using QUASADEX.Commands.Security.Passwords;
  using QUASADEX.Operations;

  internal class PasswordManagerCreateOperation
    : SecurityManagerOperation
  {
    #region Value members ...
    /// <summary>
    /// Holds the builder arguments as plain objects; conversion to handles, bool and string happens
    /// only in Execute.
    /// </summary>
    private readonly Parameters P = new Parameters();
    #endregion

    #region Verbose property ...
    /// <summary>
    /// Hides the inherited Verbose with a field fixed to false. Execute copies it into the flag it
    /// passes to EndJournal.
    /// </summary>
    protected new
    bool Verbose = false;
    #endregion

    #region Executable ...
    public
    PasswordManagerCreateOperation(
      IExecutionContext         ec,
      OperationJournalWriter    journal = default(OperationJournalWriter)
      )
      : base( ec, journal )
    {
    } // PasswordManagerCreateOperation ()


    public
    PasswordManagerCreateOperation WithPrincipal( object argument )
    {
      P.Principal = argument;
      return this;
    } // WithPrincipal ( .. )


    public
    PasswordManagerCreateOperation WithCollection( object argument )
    {
      P.Collection = argument;
      return this;
    } // WithCollection ( .. )


    public
    PasswordManagerCreateOperation WithDisableActivation( object argument )
    {
      P.DisableActivationMessageSending = argument;
      return this;
    } // WithDisableActivation ( .. )


    public
    PasswordManagerCreateOperation WithStaticActivationCode( object argument )
    {
      P.StaticActivationCode = argument;
      return this;
    } // WithStaticActivationCode ( .. )


    public
    IPasswordManager Execute()
    {
      IPasswordManager          result;
      IKeyStoreContainerHandle  collection;
      IPrincipalHandle          principal;
      ILogMessageTemplate       template;
      bool                      dispose = Verbose;


#pragma warning disable SA1305
      template = Log.CreateDebug().WithHeader( "M2158-07: create password manager ..." );
#pragma warning restore SA1305

      // Opened before the try block, so EndJournal in the finally block has a journal even when
      // validation fails.
      base.CreateJournal();

      try
      {
        collection = ValidateKeyStoreManager( P.Collection );
        principal = ValidatePrincipal( P.Principal );

        // The principal is refreshed with the Force option before the manager is created from it.
        principal.Refresh( PrincipalRefreshOption.Force );

        // The factory builds the manager from Target, the collection and the principal, and
        // returns it through the out parameter.
        ObjectFactory.CreateInstance( out result, Target, collection, principal );

        // A missing argument is replaced by false before conversion, so activation messages stay
        // enabled unless the caller asks otherwise.
        result.DisableActivationMessageSending = ExpressionConverter.ConvertToBoolean( EC, P.DisableActivationMessageSending ?? false, true );
        result.StaticActivationCode = ExpressionConverter.ConvertToString( EC, P.StaticActivationCode );
        // Attached only after both settings are applied, so the principal receives a fully
        // configured manager.
        principal.AttachObject( result, HandleAttachOption.visible );

        // The header is replaced with the created manager only on success; on failure the catch
        // block rewrites it instead.
        template = template.WithHeader( "M2158-07: password manager [{0}] created.", result );
      }
      catch ( Exception error )
      {
        // The template becomes an error-severity entry with the exception data before the wrapping
        // exception is thrown. The finally block still passes it to EndJournal.
        template = template
              .WithHeader( "E2158-08: password manager creation failed:\n{0}", error.ToSummaryString() )
              .WithExceptionData( error )
              .WithSeverity( LogSeverity.Error );

        throw
          new ApplicationException( "E2158-08: password manager creation failed.", error );
      }

      finally
      {
        EndJournal ( template, dispose );
      }

      return result;
    } // Execute ()
    #endregion

    #region PasswordManagerCreateOperation.Parameters {C} ...
    private
    class Parameters
    {
      public object             Collection;
      public object             DisableActivationMessageSending;
      public object             StaticActivationCode;
      public object             Principal;
    } // PasswordManagerCreateOperation.Parameters
    #endregion
  }
}
