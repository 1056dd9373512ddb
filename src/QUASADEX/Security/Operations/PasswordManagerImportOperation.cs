/*
 * Imports user accounts and passwords from a plain-text source into a password manager. The source
 * is parsed lazily into UserEntry records, one per line, each holding an e-mail style user name
 * followed by a password. Execute walks those records, acquires each user's domain through Target,
 * and then sets the password on the manager named by the command. WithNode must be called first,
 * because both lazy values read Node. Lines that do not have the expected shape are skipped
 * silently, while a source of any other content type stops the import with an error.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using QUASADEX.Operations;

namespace QUASADEX.Security.Operations
{
  using Common;
  using QUASADEX;
  using QUASADEX.Interfaces;
  using QUASADEX.Commands.Security;

  /// <summary>
  /// Implements the Import operation for the PasswordManager type.
  /// </summary>

  internal class PasswordManagerImportOperation
    : SecurityManagerOperation
  {
    #region Value members ...
    /// <summary>
    /// Resolved once and then shared by every iteration of Execute.
    /// </summary>
    private readonly 
    Lazy<IPasswordManager> _manager;

    /// <summary>
    /// ToArray reads the whole source before the first account is installed, so a bad source stops
    /// the import before any SetPassword call.
    /// </summary>
    private readonly 
    Lazy<UserEntry[]> _users;
    #endregion

    #region Manager property ...
    protected
    IPasswordManager Manager
    {
      get
        => _manager.Value;
    }
    #endregion
    #region Node property ...
    protected
    PasswordManagerImportCommand Node
    {
      get;
      private set;
    } // Node
    #endregion
    #region UsersToInstall property ...
    protected
    UserEntry[] UsersToInstall
    {
      get
        => _users.Value;
    } // UsersToInstall
    #endregion

    #region Executable ...
    public
    PasswordManagerImportOperation(
      IExecutionContext         ec,
      OperationJournalWriter    journal = default(OperationJournalWriter)
      )
      : base( ec, journal )
    {
      _manager = new Lazy<IPasswordManager>( ValidatePasswordManager, true );
      _users = new Lazy<UserEntry[]>( () => ValidateUserEntries().ToArray() );
    } // PasswordManagerImportOperation ()


    public
    PasswordManagerImportOperation WithNode( PasswordManagerImportCommand node )
    {
      Node = node;
      return this;
    } // WithNode (..)


    /// <summary>
    /// This type's manager.
    /// </summary>
    /// <returns>The password manager associated with this operation.</returns>

    private
    IPasswordManager ValidatePasswordManager()
    {
      IPasswordManager          result;

      // The extraction rule is limited to IPasswordManager. The as cast gives null for anything
      // else, and the check below turns that into an argument error.
      result =
        new Converter.Rules.AssetIdentifierMultiExtractionRule(
          new[]
          {
            typeof( IPasswordManager )
          }
          ).Apply( EC, Node.PasswordManager ) as IPasswordManager;

      if ( result == null )
      {
        throw
          new ArgumentException( "E3790-10: PWD manager argument was not accepted." );
      }

      return result;
    } // ValidatePasswordManager ()


    /// <summary>
    /// Builds a set of PWD records to attach to this determined by the
    /// argument entries.
    /// </summary>
    /// <returns>Yields a record.</returns>

    private
    IEnumerable<UserEntry> ValidateUserEntries()
    {
      INamespaceHandle          source;

      // Resolved only to check its content type; the content itself is opened separately through
      // StreamConverter below.
      source = NamespaceResolver.ResolveNamespace( EC, Node.Source, false );

      if ( source.ContentType is QUASADEX.ContentTypes.Text.PlainTextContentType )
      {
        // Both streams are disposed when the enumeration ends, which happens inside the ToArray
        // call.
        using ( Stream content = StreamConverter.ConvertToStream( EC, Node.Source ) )
        using ( var reader = new StreamReader(content) )
        {
          for ( string line; (line = reader.ReadLine()) != null; )
          {
            // Lines starting with ';' or '#' are comment lines. Empty lines yield no parts and are
            // dropped by the length check below.
            if ( line.StartsWith( ";" ) || line.StartsWith( "#" ) )
            {
              continue;
            }

            string[]             parts;

            parts = line.Split( new[] { ' ', '\t' }, 2, StringSplitOptions.RemoveEmptyEntries )
                  .Select( p => p.Trim() ).ToArray();

            // A name with no password after it is skipped.
            if ( 1 < parts.Length )
            {
              // Names that fail e-mail validation are skipped without an error.
              if ( NameValidation.ValidateEmailName( parts[0] ) )
              {
                var                mparts = parts[0].Split( new[] { '@'}, 2 );

                yield
                return
                  new UserEntry
                  {
                    Domain = mparts[1],
                    UserName = parts[0],
                    Password = parts[1]
                  };
              }
            }
          } // .. for ..
        } // .. using ..
      }
      else
      {
        // Because this is an iterator, the exception is raised only when UsersToInstall is first
        // read, not when the operation is built.
        throw
          new ArgumentException( $"E3790-11: PWD source {source.URI.Quote()} was not accepted." );
      }
    } // ValidateUserEntries ()


    /// <summary>
    /// Installs the user accounts and their passwords.
    /// </summary>
    /// <returns><c>null</c> on success.</returns>

    public
    object Execute()
    {
      // The first read of UsersToInstall parses the whole source.
      foreach ( var user in this.UsersToInstall )
      {
        Log.Pimp( "R3790-12: PWD install account ({0}) ...", user.UserName.Quote() );

        // Issued once per entry before its password is set, so users who share a domain issue the
        // same command again.
        Target.Execute
        (
          new
          QUASADEX.Commands.Identity.DomainAcquireCommand()
          {
            Domain = user.Domain
          }
        );

        // Manager is resolved on the first pass here, so an invalid manager argument shows up only
        // after the first domain command has run, and never if the source yields no entries.
        Manager.SetPassword( user.UserName, user.Password );
      } // .. for ..

      // Returns null however many entries were installed, including none.
      return null;
    } // Execute ()
    #endregion

    #region PasswordManagerImportOperation.UserEntry {C} ...
    /// <summary>
    /// This is a small container for data installed or deinstalled by
    /// this operation.
    /// </summary>

    protected
    class UserEntry
    {
      public string Domain;
      public string UserName;
      public string Password;
    } // PasswordManagerImportOperation.UserEntry
    #endregion
  } // PasswordManagerImportOperation {C}
}
