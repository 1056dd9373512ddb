#region electronic identity (EID)


namespace Communication.Server.DIGID.Diagnostics
{
    /// <summary>
    /// Base class hierarchy for all electronic id (DIGID) trace semantic.
    /// </summary>
    /// <remarks>Once in a while, the digital identity can be used as identifier to a credential. Enrolment assigns this binding. The client configuration is indentified through this external binding.</remarks>
    public class DigitalIdentityTraceFlag { }

    /// <summary>
    /// None-shared semantic for client-specific monitoring.
    /// </summary>
    public class DigitalIdentityClientTraceFlag : DigitalIdentityTraceFlag { }

    /// <summary>
    /// Semantic to analyze summary traces during runtime.
    /// </summary>
    public class DigitalIdentitySummaryTraceFlag : DigitalIdentityTraceFlag { }

    /// <summary>
    /// Semantic to analyze state traces during runtime.
    /// </summary>
    public class DigitalIdentityStateTraceFlag : DigitalIdentityTraceFlag { }

    /// <summary>
    /// Semantic to track events during runtime.
    /// </summary>
    public class DigitalIdentityEventsTraceFlag : DigitalIdentityTraceFlag { }

    /// <summary>
    /// Semantic to track verbose includes of a runtime.
    /// </summary>
    public class DigitalIdentityVerboseTraceFlag : DigitalIdentityTraceFlag
    {
    }
}

#endregion
