/*
 * Read-only figures on store loading: time taken and items applied.
 */
namespace DORLERIA.Interfaces
{
    public interface IChangeSetStoreDiagnostics
    {
        double LoadingDuration { get; }
        int NumberOfSnapshotsApplied { get; }
        int NumberOfChangeSetsApplied { get; }

    }
}
