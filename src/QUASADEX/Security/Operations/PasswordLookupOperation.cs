/*
 * Looks up passwords through a credential manager and returns either the whole search result or
 * one password as plain text. WithManager and WithNode must be called before Execute, because
 * Execute reads Manager and every lazy value reads Node. Execute builds one PasswordSearchArgument
 * from the converted location, service and user name, and queries the manager once. In plain-text
 * mode it picks the first result that is a password handle and asks it for its text. If no such
 * handle exists, or the handle cannot give its text, an exception is thrown instead of returning
 * null.
 */
using System;
using System.Linq;

namespace QUASADEX.Security.Operations
{
  using QUASADEX;
  using QUASADEX.Interfaces;
  using QUASADEX.Exceptions;
  using QUASADEX.Commands;
  using QUASADEX.Commands.Identity;
  using QUASADEX.Commands.Security.Passwords;
  using QUASADEX.Operations;
  using QUASADEX.Security.Abstract;

  /// <summary>
  /// Looks up and returns an associated PASSWORD transaction.
  /// </summary>

  internal class PasswordLookupOperation
    : CredentialOperation
  {
    #region Value members ...
    /// <summary>
    /// Each of these lazy values converts its node expression only on first read, so an expression
    /// is evaluated at most once per operation and not before Execute needs it.
    /// </summary>
    private readonly 
    Lazy<string> _location;

    private readonly 
    Lazy<string> _serviceidentifier;

    private readonly 
    Lazy<string> _username;

    /// <summary>
    /// Built from the three values above, so reading it forces all three conversions.
    /// </summary>
    private readonly 
    Lazy<PasswordSearchArgument> _searchargument;
    #endregion

    #region Node property ...
    /// <summary>
    /// Set only through WithNode. The lazy values and WantPlainText dereference it, so it must be
    /// set before any of them is read.
    /// </summary>
    protected PasswordLookupCommand Node
    {
      get;
      private set;
    }
    #endregion
    #region Location property ...
    protected string Location
    {
      get
        => _location.Value;
    } // Location
    #endregion
    #region ServiceIdentifier property ...
    protected string ServiceIdentifier
    {
      get
        => _serviceidentifier.Value;
    } // ServiceIdentifier
    #endregion
    #region UserName property ...
    protected string UserName
    {
      get
        => _username.Value;
    } // UserName
    #endregion
    #region SearchArgument property ...
    protected PasswordSearchArgument SearchArgument
    {
      get
        => _searchargument.Value;
    }
    #endregion

    #region WantPlainText property ...
    protected
    bool WantPlainText
    {
      // Unlike the lazy values, this is converted again on every read.
      get
        => ExpressionConverter.ConvertToBoolean(EC,Node.WantPlainText,true);
    } // WantPlainText
    #endregion

    #region Executable ...
    public
    PasswordLookupOperation(
      IExecutionContext           ec,
      OperationJournalWriter      journal = default(OperationJournalWriter)
      )
      : base(ec,journal)
    {
      // Only the factories are wired up here; nothing is converted yet, so Node can still be
      // assigned after construction.
      _location = new Lazy<string>( ValidateLocation );
      _serviceidentifier = new Lazy<string>( ValidateServiceIdentifier );
      _username = new Lazy<string>( ValidateUserName );
      _searchargument = new Lazy<PasswordSearchArgument>( ValidateSearchArgument );
    } // PasswordLookupOperation ()


    public
    PasswordLookupOperation WithManager( ICredentialManager manager )
    {
      // Execute reads Manager for the lookup, so this must run before Execute.
      SetManager(manager);
      return this;
    } // WithManager (..)


    public
    PasswordLookupOperation WithNode( PasswordLookupCommand node )
    {
      Node = node;
      return this;
    } // WithNode (..)


    /// <summary>
    /// Validates the location from the node.
    /// </summary>

    private
    string ValidateLocation()
    {
      string                    result = default(string);

      // Nothing is checked beyond the conversion; the converted value is returned as it is.
      result = ExpressionConverter.ConvertToString( EC, Node.Location );

      return result;
    } // ValidateLocation ()


    private
    string ValidateUserName()
    {
      string                    result = default(string);

      result = ExpressionConverter.ConvertToString( EC, Node.UserName );

      return result;
    } // ValidateUserName ()


    private
    string ValidateServiceIdentifier()
    {
      string                    result = default(string);

      result = ExpressionConverter.ConvertToString( EC, Node.Service );

      return result;
    } // ValidateServiceIdentifier ()


    private
    PasswordSearchArgument ValidateSearchArgument()
    {
      // Reading Location, ServiceIdentifier and UserName here triggers their lazy conversions in
      // that order.
      return new PasswordSearchArgument
      {
        Destination = Location,
        ServiceIdentifier = ServiceIdentifier,
        UserName = UserName
      };
    } // ValidateSearchArgument () 


    public
    object Execute()
    {
      object                    result = default(object);
      PasswordSearchResultCollection
                                searchresults;


      // One lookup per Execute; how entries match the argument is up to the manager.
      searchresults = Manager.LookupPassword(SearchArgument);


      if ( WantPlainText )
      {
        // Only the first result that is a password handle is used. OfType skips other result
        // types, and any later handles are ignored: for results [other, handleA, handleB] this
        // yields handleA.
        var
        firstresult = searchresults.Items
          .Select( e => e.Result )
#pragma warning disable 0618
          .OfType<global::Security.Interfaces.Passwords.IPasswordHandle>()
#pragma warning restore 0618
          .FirstOrDefault();

        if ( firstresult != null )
        {
          string                plaintext;

          // GetPlainText reports failure through its return value, and the handle's Error is
          // passed on with the exception.
          if ( ! firstresult.GetPlainText( out plaintext) )
          {
            throw
              new PasswordUnavailableException( "E3458-08: password handle did not return as password.", firstresult.Error );
          }

          result = plaintext;
        }
        else
        {
          // Reached when the search produced no password handle at all, including when it returned
          // no results.
          throw
            new ArgumentException( "E3458-09: password unavailable." );
        }
      }
      else
      {
        // Without plain text the caller gets the full collection and no handle is asked for its
        // text.
        result = searchresults;
      }

      return result;
    } // Execute ()
    #endregion
  } // PasswordLookupOperation {C}
}
