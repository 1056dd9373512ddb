/*
 * Declares a delegate that takes a change and its name path and returns a Boolean verdict.
 */
namespace DORLERIA.Changes
{
    using System;
    using System.Collections.Generic;

    public delegate Boolean ChangeFilter(IEnumerable<String> path, Change change);
}
