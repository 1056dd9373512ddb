/*
 * Orders DateTime values newest first by comparing their tick counts in reverse.
 */
using System;
using System.Collections.Generic;

namespace DORLERIA.Comparers;

public class DescendingDateTimeComparer : IComparer<DateTime>
{
    public int Compare(DateTime x, DateTime y)
    {
        return y.Ticks.CompareTo(x.Ticks);
    }
}
