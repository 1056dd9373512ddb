using DORLERIA.Changes;
using System;
using System.Collections.Generic;

namespace DORLERIA.Namespaces;

/// <summary>
/// What happened in a namespace: a change set written, or an attribute change at Path.
/// </summary>
public class NamespaceEventArgs : EventArgs
{
    public NamespaceEventCode Code { get; }

    public ChangeSet ChangeSet { get; }

    public Change Change { get; }

    /// <summary>
    /// The containing path of the change.
    /// </summary>
    public IEnumerable<String> Path { get; }

    /// <summary>
    /// The attribute's name, for attribute events.
    /// </summary>
    public AttributeName Name { get; }

    public NamespaceEventArgs(NamespaceEventCode code, ChangeSet cset, IEnumerable<String> path = null)
    {
        Code = code;
        ChangeSet = cset;
        Path = path ?? new String[0];
    }

    public NamespaceEventArgs(NamespaceEventCode code, IEnumerable<String> path, Change change, AttributeName name)
    {
        Code = code;
        Path = path;
        Change = change;
        Name = name;
    }

    /// <summary>
    /// The path that subscribers are notified of.
    /// </summary>
    public IEnumerable<String> GetNotificationPath() => Path;
}
