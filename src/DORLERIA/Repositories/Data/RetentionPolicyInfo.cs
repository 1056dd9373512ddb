/*
 * Empty class with no members; it carries no data.
 */
namespace DORLERIA.Repositories.Data
{
    public class RetentionPolicyInfo
    {
    }
}
