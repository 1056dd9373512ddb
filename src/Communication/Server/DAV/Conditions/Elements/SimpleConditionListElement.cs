/*
 * Marker base for the leaves a simple list holds: state tokens, entity tags and inversions.
 */
namespace Communication.Server.DAV.Conditions.Elements;

public abstract class SimpleConditionListElement: ConditionListElement
{
}
