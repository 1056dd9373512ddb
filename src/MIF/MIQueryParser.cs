/*
 * Splits a slash-separated text path into the segments of a new query, giving an empty path for
 * blank input.
 */
using Common;
using MIF.Abstract;
using MIF.Converters;
using System;
using System.Collections.Generic;
using System.Linq;
using MIF.Data;

namespace MIF
{
    public class MIQueryParser
    {
        public MIQuery Parse(string text)
        {
            var query = new MIQuery()
            {
                Path = ParsePath(text).ToList()
            };


            return query;
        }

        public IEnumerable<MISegment> ParsePath(string text)
        {
            // Split keeps empty pieces, so "/a" yields an empty first segment and "a//b" an empty
            // middle one.
            return string.IsNullOrWhiteSpace(text) ? new MISegment[0] :
                text.Split('/').Select(p => new MISegment(p));
        }
    }
}
