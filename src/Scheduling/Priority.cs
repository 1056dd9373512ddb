/*
 * Priorities run in ascending numeric order, so the lower the value, the sooner queued work runs;
 * Highest is 0 and Lowest, the default, is 9999.
 */
namespace Scheduling
{
    public enum Priority
    {
        Highest = 0,

        PlatformSetup = 200,
        StorageRequest = 1000,
        ReplicationRequest = 1500,
        RequestRouting = 2000,
        Reporting = 3000,
        AuthenticationRequest = 4000,
        ClientRequest = 6000,
        CacheRequest = 7000,
        
        /// <summary>
        /// These values (99 to 108) are below PlatformSetup (200), so they run ahead of every other
        /// named priority except Highest, whatever their place in the list.
        /// </summary>
        DefectReport = 99,
        Network = 100,
        Adapter = 101,
        MessageOther = 103,
        CubeClientRequest = 104,
        MessageClient = 105,
        CubeProvider = 106,
        CubeAuthentication = 107,
        CubeTransvalidate = 108,

        PackageRequest = 5000,
        

        Lowest = 9999,

        /// <summary>
        /// The priority of work queued without one of its own.
        /// </summary>
        Default = Lowest,
    }
}
