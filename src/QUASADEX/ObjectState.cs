/*
 * Shared object state codes grouped by thousands: generic states in the 1000s, successes in the
 * 2000s, intermediate states in the 3000s, invalid at 4000, errors from 5000 and final at 9999,
 * with unspecified at 0. A value v lies in the success band when 2000 <= v < 3000; for example,
 * modified is 2028.
 */
using QUASADEX.Attributes;
using Common;

namespace QUASADEX {

[HtmlConverter("ObjectStateToHtmlConverter")]
[PersistedEnumValuesAttribute]
public enum ObjectState
{
    // Unspecified state
    unspecified = 0,

    // Special state for bootstrapping 
    initial     = 1000,

    // Generic initial/final states 
    notrunning  = 1001,
    shutdown    = 1002,
    absent      = 1003,
    tolerated   = 1004,
    ignored     = 1005,
    unavailable = 1006,

    // Generic operational states
    unmodified  = 1007,
    closed      = 1008,
    notinstalled= 1009,
    starting    = 1010,

    // Successful states
    ready       = 2000,
    present     = 2001,
    completed   = 2002,
    already     = 2003,
    accepted    = 2004,
    dispatch    = 2005,
    hosting     = 2006,
    running     = 2007,
    available   = 2008,
    connected   = 2009,
    /// <summary>
    /// 2010 is unassigned, so connected 2009 is followed by inserted 2011.
    /// </summary>
    inserted    = 2011,
    updated     = 2012,
    fulfilled   = 2013,
    removed     = 2014,
    granted     = 2015,
    revoked     = 2016,
    installed   = 2017,
    uninstalled = 2018,
    submitted   = 2019,
    mounted     = 2020,
    bare        = 2021,
    applied     = 2022,
    registered  = 2023,
    enabled     = 2024,
    imported    = 2025,
    loaded      = 2026,
    created     = 2027,
    modified    = 2028,
    /// <summary>
    /// Pairs with strongly_rejected at 5025 in the error band.
    /// </summary>
    strongly_accepted = 2029,

    // Intermediate states
    pending     = 3000,
    activation  = 3001,
    loading     = 3002,
    validating  = 3003,
    working     = 3004,
    /// <summary>
    /// 3005 to 3008 are unassigned between working 3004 and connecting 3009.
    /// </summary>
    connecting  = 3009,
    drafted     = 3017,
    received    = 3019,
    cancelling  = 3020,
    failover    = 3021,
    scheduled   = 3022,
    notloaded   = 3023,
    revision    = 3025,
    incomplete  = 3026,

    // Error states
    invalid     = 4000,
    failed      = 5000,
    cancelled   = 5001,
    rejected    = 5005,
    deleted     = 5006,
    /// <summary>
    /// Member names are lowercase, so Enum.ToString gives "notfound" for 5007.
    /// </summary>
    notfound    = 5007,
    nomember    = 5008,
    disconnected= 5009,
    disabled    = 5010,
    terminated  = 5011,
    stopped     = 5012,
    discarded   = 5019,
    expired     = 5023,
    unsupported = 5024,
    strongly_rejected = 5025,

    // Final generic state 
    final       = 9999
}
}
