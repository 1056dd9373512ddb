/*
 * Marker base for anything that may sit inside a condition list.
 */
namespace Communication.Server.DAV.Conditions.Elements;

using Conditions;

public abstract class ConditionListElement: ConditionElement
{
}
