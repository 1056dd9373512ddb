namespace Common
{
    /// <summary>
    /// <see cref="ObjectDebugFormatter.ToDebugString(object)"/> as an extension of every object;
    /// the formatter's own method is the one that <c>using static</c> callers name.
    /// </summary>
    public static class ObjectDebugExtensions
    {
        public static string ToDebugString(this object argument) => ObjectDebugFormatter.ToDebugString(argument);
    }
}
