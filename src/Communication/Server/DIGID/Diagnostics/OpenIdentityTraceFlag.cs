#region open-id (OID)


namespace Communication.Server.DIGID.Diagnostics
{
    /// <summary>
    /// Base class hierarchy for all web-service (OEID) trace semantic.
    /// </summary>
    /// <remarks>The open-id is web based service. Client is bound either by digital-id, or other mean of identification. The session holds the bound open-id.</remarks>
    public class OpenIdentityTraceFlag { }

    /// <summary>
    /// A <see cref="Communication.Server.DIGID.Diagnostics.OpenIdentityTraceFlag"/> semantic to track traces inside web-service operations.
    /// </summary>
    public class OpenIdentityOperationTraceFlag : OpenIdentityTraceFlag { }

    /// <summary>
    /// A <see cref="Communication.Server.DIGID.Diagnostics.OpenIdentityTraceFlag"/> semantic to track traces inside runtime executables.
    /// </summary>
    public class OpenIdentityHostTraceFlag : OpenIdentityTraceFlag { }

    /// <summary>
    /// A <see cref="Communication.Server.DIGID.Diagnostics.OpenIdentityTraceFlag"/> semantic to track traces inside REST-FUL http-command invocation.
    /// </summary>
    public class OpenIdentityIOTraceFlag : OpenIdentityTraceFlag { }
}

#endregion
