/*
 * Builds a one-line postal summary: the space-joined first and common name, then up to three
 * "AddressLine1".."AddressLine3" attribute values, then the AddressLine1 and StreetAddress
 * properties, and last a country-postcode-locality part, all joined with ", ".
 */
using QUASADEX.Commands.Publication.Elements;
using Common;
using System;
using System.Collections.Generic;
using System.Linq;

namespace QUASADEX.Extensions
{
    public static class PostalLocationElementExtensions
    {
        public static string GetSummaryName(this PostalLocationElement location)
        {
            var name = new object[]
            {
                location.FirstName,
                location.CommonName
            }.OfType<string>().ToSeparatorList(" ");
            IEnumerable<string> items = new[] { name };
            if (location.Attributes != null)
            {
                // For each of the keys AddressLine1, AddressLine2 and AddressLine3 the last string
                // value is taken; missing lines are dropped by the outer OfType filter.
                items = items.Concat(Enumerable.Range(1, 3).Select(i => location.Attributes.OfType<PublicationAttributeElement>().
                                        Where(e => e.Key == "AddressLine" + i).Select(e => e.Value).OfType<string>().LastOrDefault()).
                                        OfType<string>());
            }
            var line1 = location.AddressLine1 as string;
            if (line1 != null) items = items.Concat(new[] { line1 });
            var line2 = location.StreetAddress as string;
            if(line2 != null) items = items.Concat(new[] { line2 });
            if (location.Locality is string || location.PostalCode is string)
            {
                // For example, Country "CH", PostalCode "8000" and Locality "Zurich" give "CH-8000
                // Zurich".
                items = items.Concat(new[] { $"{location.Country}-{location.PostalCode} {location.Locality}" });
            }
            return items.ToSeparatorList(", ");
        }
    }
}
