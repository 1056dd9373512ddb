/*
 * Declares empty marker classes, all under one root, CubeMifTraceFlag, which has six direct
 * subclasses: four for the service and two for the client.
 */
#region BRIVOTEC.Common/CubeNetMifDebugFlags.cs
namespace BRIVOTEC.Diagnostics
{
    public class CubeMifTraceFlag
    {
    }

    public class CubeMifServiceIOTraceFlag : CubeMifTraceFlag
    {
    }

    public class CubeMifServiceEventsTraceFlag : CubeMifTraceFlag
    {
    }

    public class CubeMifServiceStateTraceFlag : CubeMifTraceFlag
    {
    }

    public class CubeMifServiceVerboseTraceFlag : CubeMifTraceFlag
    {
    }

    /// <summary>
    /// This class and the next use the plural Flags in their names.
    /// </summary>
    public class CubeMifClientEventsTraceFlags : CubeMifTraceFlag
    {
    }

    public class CubeMifClientIOTraceFlags : CubeMifTraceFlag
    {
    }
}
#endregion
