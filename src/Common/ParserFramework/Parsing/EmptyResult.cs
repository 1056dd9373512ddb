/*
 * Marker type whose only behaviour is printing as "(empty)".
 */
namespace Common.ParserFramework.Parsing
{
    internal class EmptyResult
    {
        public override string ToString() => "(empty)";
    }
}
