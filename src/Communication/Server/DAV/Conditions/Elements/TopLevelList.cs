/*
 * Marker base shared by tagged and untagged top-level lists.
 */
namespace Communication.Server.DAV.Conditions.Elements;

public abstract class TopLevelList: ConditionList
{
}
