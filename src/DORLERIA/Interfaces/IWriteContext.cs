using DORLERIA.Changes;
using DORLERIA.Namespaces;
using System.Collections.Generic;
using System.Diagnostics.Contracts;

namespace DORLERIA.Interfaces;

/// <summary>
/// Write context denotes an operational context in which an object
/// writes content to its containing subject.
/// </summary>
public interface IWriteContext
{
    /// <summary>
    /// The input changeset that invokes the current WriteChanges series.
    /// </summary>
    ChangeSet InputChangeSet { get; }
    
}

/// <summary>
/// Write root context encapsulates a change-mode conditional write
/// operational context. The encapsulation for a cmw operation allows for
/// the developer to run namespace without an implemented root to 
/// collect all pendign transfers and write them at the end of composite
/// write.
/// </summary>
public interface IWriteContextRoot : IWriteContext
{
    /// <summary>
    /// Pending transfers collected during a composite write, to be written when it ends.
    /// </summary>
    IEnumerable<StreamContentTransfer> Transfers { get; }
}
