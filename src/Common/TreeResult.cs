namespace Common
{
    /// <summary>
    /// One node of a <see cref="Tree{T}"/> as a query returns it: its path from the root and its
    /// value, which is null for a node that only leads to deeper nodes.
    /// </summary>
    public class TreeResult<T> where T : class
    {
        public TreeResult(string[] path, T value)
        {
            Path = path;
            Value = value;
        }

        public string[] Path { get; }

        public T Value { get; }
    }
}
