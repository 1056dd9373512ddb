/*
 * Plain data: a RangeCollection holds RangeSections, each a 64-bit Start offset and Length.
 */
using System;

namespace Cube.Interface.Parameters
{
    public class RangeCollection
    {
        public RangeSection[] Sections;
    }

    public class RangeSection
    {
        public RangeSection(Int64 offset, Int64 length)
        {
            Start = offset;
            Length = length;
        }

        public Int64 Start;
        public Int64 Length;
    }
}
