/*
 * Publish and Notify are aliases that share the values of Published and Announcement.
 */
namespace DORLERIA.Publications.Data
{
    public enum PublicationEventKind
    {
        Unspecified,
        Published,
        Announcement,
        Honored,
        Mounted,
        UnMounted,
        Publish = Published,
        Notify = Announcement,
    }
}
