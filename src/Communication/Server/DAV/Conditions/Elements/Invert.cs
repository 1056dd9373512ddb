/*
 * Negates exactly one simple element; the display form prefixes "NOT ".
 */
namespace Communication.Server.DAV.Conditions.Elements;

public class Invert: SimpleConditionListElement
{
    public SimpleConditionListElement Element { get; private set; }

    internal Invert(SimpleConditionListElement e)
    {
        Element = e;
    }

    public override string ToString() => "NOT " + Element?.ToString();
}
