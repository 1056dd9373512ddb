namespace Communication.Diagnostics
{
  using Common;

  /// <summary>Represents a tracepoint switch.</summary>
  public abstract class DnsTraceFlag
  {
    /// <summary>Constructor.</summary>
    protected DnsTraceFlag()
    {
    }
  }

  /// <summary>Represents tracepoint for DnsManager.</summary>
  public class DnsManagerTraceFlag : DnsTraceFlag
  {
    /// <summary>Constructor.</summary>
    public DnsManagerTraceFlag()
    {
    }
  }

  /// <summary>Represents a tracepoint switch for DNS source commands.</summary>
  public class DnsSourceTraceFlag : DnsTraceFlag
  {
    /// <summary>Constructor.</summary>
    public DnsSourceTraceFlag()
    {
    }
  }

  /// <summary>Represents a tracepoint switch for DNS protocol commands.</summary>
  public class DnsResolverTraceFlag : DnsTraceFlag
  {
    /// <summary>Constructor.</summary>
    public DnsResolverTraceFlag()
    {
    }
  }

  /// <summary>Represents a tracepoint switch for DNS protocol commands.</summary>
  public class DnsResolverIOTraceFlag : DnsTraceFlag
  {
    /// <summary>Constructor.</summary>
    public DnsResolverIOTraceFlag()
    {
    }
  }
}
