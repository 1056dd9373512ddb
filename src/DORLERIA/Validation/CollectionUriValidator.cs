/*
 * Checks and normalizes collection URIs, which must parse as absolute URIs. The optional flag lets
 * a missing value pass. The three methods differ in their result: a bool, a parsed Uri, or the
 * unchanged string.
 */
using System;

namespace DORLERIA.Validation
{
	public static class CollectionUriValidator
	{
		/// <summary>
		/// Only null counts as missing here. An empty or whitespace string goes to TryCreate and
		/// fails, so "" gives false even when optional is true, unlike the two methods below.
		/// </summary>
		public static bool IsValidCollectionURI(string argument, bool optional = false)
		{
			bool result = false;

			if (argument != null)
			{
				if (Uri.TryCreate(argument, UriKind.Absolute, out Uri uri))
				{
					result = true;
				}
			}
			else
			{
				result = optional;
			}

			return result;
		}

		/// <summary>
		/// Null, empty or whitespace input throws unless optional, which returns null. A relative
		/// value such as "a/b" throws as malformed.
		/// </summary>
		public static Uri NormalizeCollectionURI(string argument, bool optional = false)
		{
			Uri result;

			if (string.IsNullOrWhiteSpace(argument))
			{
				if (optional == false)

					throw new ArgumentException("E4533-01: collection-uri required.");
				else
					result = null;
			}
			else
			{
				if (Uri.TryCreate(argument, UriKind.Absolute, out result) == false)

					throw new ArgumentException("E4339-08: collection-uri malformed.");
			}

			return result;
		}

		/// <summary>
		/// Returns the input string unchanged when valid. Blank input is already handled above, so
		/// the check needs no optional flag.
		/// </summary>
		public static string ValidateCollectionURI(string argument, bool optional = false)
		{
			string result;

			if (string.IsNullOrWhiteSpace(argument))
			{
				if (optional == false)

					throw new ArgumentException("E4533-05: collection-uri required.");
				else
					result = null;
			}
			else if (IsValidCollectionURI(argument))
				result = argument;
			else
				throw new ArgumentException("E4499-02: collection-uri malformed.");

			return result;
		}
	}
}
