/*
 * Helpers that turn anchor data into a policy key and turn keyword text into a normal form.
 */
using System;
using System.Text.RegularExpressions;

using DORLERIA.Converters;
using DORLERIA.Interfaces;
using DORLERIA.Manifest;
using DORLERIA.Publications.Data;
using DORLERIA.Security;
using DORLERIA.Streams;

using Common;
using Common.Xml;

namespace DORLERIA.Converters
{
	public class AnchorDataConverter
	{
		/// <summary>
		/// Returns the Unique array itself, not a copy, so it is the same bytes that AnchorData
		/// reads from its id attribute.
		/// </summary>
		public static byte[] ConvertToPolicyKey(AnchorData data) => data.Unique;

		public static string NormalizeKeyword(string argument, bool isCaseSensitive)
		{
			// Null, empty and whitespace-only input all throw here, before any normalizing.
			if (string.IsNullOrWhiteSpace(argument)) 
				throw new ArgumentException("E5153-01: keyword text required.");

			// normalizing keywords - trim, regex replace whitespace, optional case insensitivity
			argument = argument.Trim();
			// Each run of spaces, tabs or newlines becomes one space, so "  Big \t  Data " becomes
			// "Big Data", and then "big data" when case does not matter.
			argument = Regex.Replace(argument, @"\s+", m => " ");
			if (!isCaseSensitive) argument = argument.ToLower();

			return argument;
		}
	}
}
