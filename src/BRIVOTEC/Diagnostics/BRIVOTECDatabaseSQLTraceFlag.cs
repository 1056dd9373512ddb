/*
 * Declares an empty class with no members, fields or behavior.
 */
namespace BRIVOTEC.Diagnostics
{
    public class BRIVOTECDatabaseSQLTraceFlag
    {
    }
}
