namespace DORLERIA.Interfaces;

/// <summary>
/// Write context denotes an operational context in which an object
/// writes content to its containing subject. There are two types
/// of write contexts, root and non-root. The root context encapsulates
/// layers of operation-specific contexts.
/// </summary>
public interface ITransferContext
{
    /// <summary>
    /// Informs the context the subject has an update on its transfer as part of 
    /// composite write.
    /// </summary>
    /// <param name="work"></param>
    void ReportWork(TransferWork work);
}

public enum TransferStatus
{
    /// <summary>
    /// Lifecycle states of a transfer as reported through ReportWork.
    /// </summary>
    initial,

    progress,

    completed,

    error,

    Pending = initial,
    Running = progress,
    Completed = completed,
}
