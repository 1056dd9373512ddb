namespace Common
{
    /// <summary>
    /// Test on one reduction stack item or lookahead.
    /// </summary>
    public delegate bool Predicate(object item);
}
