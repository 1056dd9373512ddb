namespace Common
{
    public enum ObjectFactoryMode
    {
        /// <summary>
        /// A new instance for each request.
        /// </summary>
        Instance,

        /// <summary>
        /// One instance per process, made on the first request.
        /// </summary>
        Singleton
    }
}
