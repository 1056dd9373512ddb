namespace Common
{
    /// <summary>
    /// What an implementation is for; it does not change how the factory makes it.
    /// </summary>
    public enum ObjectFactoryCategory
    {
        Unspecified,

        /// <summary>
        /// A class that does work for another object, such as a protection method.
        /// </summary>
        Worker
    }
}
