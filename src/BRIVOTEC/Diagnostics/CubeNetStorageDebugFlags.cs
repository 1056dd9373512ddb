/*
 * Declares two empty storage marker classes with no shared base class.
 */
#region BRIVOTEC.Common/CubeNetStorageDebugFlags.cs
namespace BRIVOTEC.Diagnostics
{
    public class FENRIVIKStorageServiceIOTraceFlag
    {
    }

    public class FENRIVIKStorageServiceVerboseTraceFlag
    {
    }
}
#endregion
