/*
 * Empty marker types used as keys for trace switches; DORLERIADatabaseReader checks
 * AONDBReadTraceFlag through ClassTrace.IsTraceEnabled, and every flag derives from
 * AONDBTraceFlag.
 */
namespace DORLERIA.Diagnostics
{
    public class AONDBTraceFlag
    {
        public AONDBTraceFlag() { }
    }

    public class AONDBSQLTraceFlag : AONDBTraceFlag { public AONDBSQLTraceFlag() { } }

    public class AONDBWriteTraceFlag : AONDBTraceFlag { public AONDBWriteTraceFlag() { } }

    public class AONDBReadTraceFlag : AONDBTraceFlag { public AONDBReadTraceFlag() { } }

    public class AONDBIOTraceFlag : AONDBTraceFlag { public AONDBIOTraceFlag() { } }

    public class AONDBWarningsTraceFlag : AONDBTraceFlag { public AONDBWarningsTraceFlag() { } }
}
