namespace Security.Protection
{
    /// <summary>
    /// Tags that protection classes carry in their factory attribute, named by the protection.
    /// </summary>
    public static class SerializationTag
    {
        public const int Aes2532 = 2532;
    }
}
