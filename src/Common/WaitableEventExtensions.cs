namespace Common
{
    public static class WaitableEventExtensions
    {
        /// <summary>
        /// Waits for the event and throws its error, so the caller keeps the event's own type to
        /// read its result.
        /// </summary>
        public static T WaitAndValidate<T>(this T e) where T : WaitableEvent
        {
            e.Wait();
            e.ValidateSuccess();
            return e;
        }
    }
}
