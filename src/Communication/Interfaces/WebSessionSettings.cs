/*
 * Mutable static defaults for session timeout and item refresh, shared process-wide.
 */
namespace Communication.Interfaces
{
    public static class WebSessionSettings
    {
        public static double DefaultSessionTimeout = 300; // 5 minutes

        public static double ItemRefreshTimeout = 300;
    }
}
