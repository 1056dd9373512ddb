/*
 * Extension methods that test names against two patterns. The Is methods return false for null or
 * non-matching input, and the Validate methods return the input unchanged or throw.
 */
using System.Text.RegularExpressions;
using Common;

namespace DORLERIA.Validation
{
  public static class FileNameValidator
  {
    public static bool IsValidFileName(this string s)
    {
      return s != null && _filename.IsMatch(s);
    }
    public static bool IsValidAttributeName(this string s)
    {
      return s != null && _attributename.IsMatch(s);
    }

    public static string ValidateFileName(this string s)
    {
      if (!IsValidFileName(s))
        throw new Exceptions.InvalidFileNameException(
          "E2610-09: argument " + s.Quote() + " was not accepted as a file-name.");
      return s;
    }

    public static string ValidateAttributeName(this string s)
    {
      if (!IsValidAttributeName(s)) throw new Exceptions.InvalidAttributeNameException();
      return s;
    }

    public static string ValidateAttributeOrFileName(this string s)
    {
      if (!IsValidFileName(s) && !IsValidAttributeName(s))
        throw new Exceptions.InvalidFileNameException(
          "E2610-10: invalid file or attribute name " + s.Quote() + " not accepted.");
      return s;
    }

    /// <summary>
    /// A file name is one or more characters, none of them a backslash, slash, semicolon, colon,
    /// double quote, question mark, asterisk, pipe or angle bracket.
    /// </summary>
    private const string _filenamenonchars = @"\\\/\;\:\""\?\*\|\<\>";
    private const string _filenameexcludedset = "[^" + _filenamenonchars + "]";

    private static readonly Regex _filename = new Regex("^" + _filenameexcludedset + "+$");

  /// <summary>
  /// An attribute name is :$ followed by dot-separated components, each starting with a letter or
  /// digit. So :$meta.v2 matches, and it cannot also pass as a file name because of its colon.
  /// </summary>
  const string _attributenamecomponent = @"[A-Za-z0-9][A-Za-z0-9_\-]*";
  static Regex _attributename = new Regex(@"^" + @"\:\$" 
         + "(?<elt>" + _attributenamecomponent + @")" + @"(\." + "(?<elt>" + _attributenamecomponent + @"))*" + @"$");
  }

}
