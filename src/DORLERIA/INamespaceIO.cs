using DORLERIA.Changes;
using DORLERIA.Interfaces;
using Common;
using System.Diagnostics.Contracts;

namespace DORLERIA;

/// <summary>
/// Denotes a namespace-io component that represents an object or domain.
/// </summary>
/// <remarks>
/// <p>
/// See namespace changes [NSC-161] for isolation changes.
/// </p>
/// </remarks>
public interface INamespaceIO
{
    /// <summary>
    /// Writes a change set and returns the resulting change set. Options may be null.
    /// </summary>
    ChangeSet Write(ChangeSet cset, WriteOptions? options = null);

    /// <summary>
    /// Reads changes; a null query is allowed.
    /// </summary>
    ChangeSet Read(ReadOptions? query = null);
}
