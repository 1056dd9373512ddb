/*
 * Checks user, group and common names. ParseUserName splits a name at its first slash into a base
 * name and an optional Base32 key ID, then classifies the base name. On failure it either throws
 * or records the error in the returned UserNameInfo. The other methods are separate yes/no checks
 * by regex or prefix.
 */
namespace DORLERIA.Validation
{
  using Common;
  using DORLERIA.Extensions;
  using DORLERIA.Exceptions;
  using DORLERIA.Security.Data;
  using System;
  using System.Linq;
  using System.Text.RegularExpressions;

  public static class UserNameValidator
  {
    /// <summary>
    /// Accepts anonymous, public, or word characters and dots followed by a slash and then
    /// uppercase letters and digits.
    /// </summary>
    static readonly Regex UserNameParser = new Regex(@"^(anonymous|public|[\w\.]+/[0-9A-Z]+)$");

    static readonly Regex CommonNameParser = new Regex(@"^(anonymous|public|[\w\.]+)$");

    public static UserNameInfo ParseUserName(string argument, bool nothrow = false)
    {
      var retval = new UserNameInfo();

      if (string.IsNullOrWhiteSpace(argument))
      {
        // This check sits outside the try, so blank input throws ArgumentNullException even when
        // nothrow is set.
        throw new ArgumentNullException(nameof(argument));
      }

      try
      {
        var array = argument.Split(new[] { '/' }, 2);

        retval.BaseName = array.First();
        string bn = retval.BaseName;

        switch (array.Skip(1).FirstOrDefault())
        {
          case null:

            //
            // This is accepted.
            //

            break;

          case string text:

            // A key ID that does not decode as Base32 fails the whole parse.
            if (!Base32Encoding.TryGetBytes(text, out retval.KeyID))
            {
              throw new ArgumentException("E5142-07: key-identifier expected.");
            }

            break;
        }

        // The wildcard prefix is removed only for classification; BaseName keeps it, so *.name is
        // classified as name.
        if (bn.StartsWith("*."))
        {
          bn = bn.Substring(2);
        }

        // The first kind that matches wins, tried in the order email, host name, identifier.
        if (bn.ValidateEmailName())
        {
          retval.BaseKind = UserBaseNameKind.EmailName;
        }
        else
        {
          if (bn.ValidateHostName())
          {
            retval.BaseKind = UserBaseNameKind.HostName;
          }
          else
          {
            if (bn.ValidateIdentifier())
            {
              retval.BaseKind = UserBaseNameKind.Identifier;
            }
            else
            {
              throw new ArgumentException("E5142-09: username common part not accepted.");
            }
          }
        }

        // An email name may not carry a key ID.
        if (null != retval.KeyID && UserBaseNameKind.EmailName == retval.BaseKind)
        {
          throw new InvalidOperationException("E5142-10: can not use an email-name with a key-identifier.");
        }
        else
        {
          retval.IsValid = true;
        }
      }
      catch (Exception e)
      {
        // With nothrow, IsValid stays false and any fields set before the failure, such as
        // BaseName, remain.
        if (!nothrow)
        {
          throw new InvalidUserNameException("E5142-08: username argument " + argument.Quote() + " was not accepted.", e);
        }
        else
        {
          retval.Error = e;
        }
      }

      return retval;
    }

    public static bool IsValidUserName(string argument)
    {
      bool retval = false;

      if (!string.IsNullOrWhiteSpace(argument))
      {
        // Either the regex or IsQualifiedName is enough; this does not run ParseUserName.
        retval = UserNameParser.IsMatch(argument) || argument.IsQualifiedName();
      }

      return retval;
    }

    public static bool IsValidGroupName(string argument)
    {
      bool retval = false;

      if (!string.IsNullOrWhiteSpace(argument))
      {
        retval = argument.StartsWith("group:");
      }

      return retval;
    }

    public static bool IsBuiltInGroupName(string argument)
    {
      // Exact, case-sensitive match; null falls to default and gives false.
      switch (argument)
      {
        case "anonymous":
        case "public":
          return true;

        default:
          return false;
      }
    }

    public static bool IsValidCommonName(string argument)
    {
      bool retval = false;

      if (!string.IsNullOrWhiteSpace(argument))
      {
        retval = CommonNameParser.IsMatch(argument);
      }

      return retval;
    }
  }
}
