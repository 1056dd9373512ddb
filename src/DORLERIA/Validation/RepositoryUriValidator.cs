/*
 * Normalizes repository locations. The local marker "." passes through, bare host names are
 * expanded to an https URI, and any other text must parse as an absolute URI, with plain http
 * refused unless EnableUnsecureURLs is set. The remote check and the list parser both build on
 * this normalization.
 */
namespace DORLERIA.Validation
{
  using Common;
  using Common.Collections;
  using System;
  using System.Collections.Generic;
  using System.Linq;

  public static class RepositoryUriValidator
  {
    public static bool EnableUnsecureURLs;

    public static string NormalizeRepositoryURI(string uri)
    {
      string retval = null;

      if (".".Equals(uri))
      {
        retval = uri;
      }
      else if (!string.IsNullOrEmpty(uri))
      {
        uri = uri.Trim();

        // An accepted host name becomes an https URI on port 4712 with a trailing slash.
        if (NameValidation.ValidateHostName(uri))
        {
          uri = "https://" + uri + ":4712/";
        }

        if (!Uri.TryCreate(uri, UriKind.Absolute, out Uri bu))
        {
          throw new ArgumentException("E4424-07: repository URI " + uri.Quote() + " not accepted.");
        }

        // Only the http scheme is refused; other schemes pass through.
        if ("http" == bu.Scheme && !EnableUnsecureURLs)
        {
          throw new NotSupportedException("E5013-14: repository unsecure access prohibited.");
        }
        else
        {
          retval = bu.ToString();
        }
      }

      return retval;
    }

    public static bool IsRemoteRepository(string uri)
    {
      uri = NormalizeRepositoryURI(uri);

      bool retval = default(bool);

      // Null, empty and "." count as local; invalid input throws from normalization instead of
      // returning false.
      if ((null == uri) || ("." == uri))
      {
        retval = false;
      }
      else
      {
        retval = true;
      }

      return retval;
    }

    public static string[] ParseRepositoryURILists(params string[] arguments)
    {
      var temp = new OrderedSet<string>();

      var list = arguments.Where(e => !string.IsNullOrWhiteSpace(e));

      foreach (var item in list)
      {
        // Splits on semicolons, commas and spaces, drops empty pieces and normalizes each one. The
        // ordered set keeps only the first occurrence, so duplicates after normalization appear
        // once. A single invalid entry makes the whole call throw.
        var range =
         from element in item.Split(';', ',', ' ').Select(e => e.Trim()).Where(e => 0 < e.Length).Select(e => NormalizeRepositoryURI(e))
         select element;

        temp.AddRange(range.ToArray());
      }

      var retval = temp.ToArray();

      return retval;
    }
  }
}
