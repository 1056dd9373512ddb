/*
 * Extension methods that classify a ManifestKind with plain switch lookups. They report whether a
 * kind has participants, requires publication, requires notification or has collection security,
 * and which default container path it uses. Any kind a switch does not list gives false, or
 * "/Publications" for the path.
 */
using DORLERIA.Repositories.Data;
using Common;

namespace DORLERIA.Manifest
{
    public static class ManifestKindClassifier
    {
        /// <summary>
        /// True for Conversation, Shared, Message, Queue and Notification. Queue and Notification
        /// are the only kinds here that have participants but need neither publication nor
        /// notification.
        /// </summary>
        public static bool HasParticipants(this ManifestKind kind)
        {
            switch (kind)
            {
                case ManifestKind.Conversation:
                case ManifestKind.Shared:
                case ManifestKind.Message:
                case ManifestKind.Queue:
                case ManifestKind.Notification:
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Public is the one kind that needs publication without having participants.
        /// </summary>
        public static bool IsPublicationRequired(this ManifestKind kind)
        {
            switch (kind)
            {
                case ManifestKind.Public:
                case ManifestKind.Conversation:
                case ManifestKind.Shared:
                case ManifestKind.Message:
                    return true;
            }
            return false;
        }

        /// <summary>
        /// BuildConversationMountPath uses this as the root of a mount path. Message, Queue and
        /// every other unlisted kind share "/Publications".
        /// </summary>
        public static string GetDefaultContainerPath(this ManifestKind kind)
        {
            switch (kind)
            {
                case ManifestKind.Public: return "/";
                case ManifestKind.Shared: return "/Shared";
                case ManifestKind.Conversation: return "/Conversations";
                default: return "/Publications";
            }
        }

        /// <summary>
        /// Same set as HasCollectionSecurity: Conversation, Shared and Message. This is a subset of
        /// the kinds that require publication.
        /// </summary>
        public static bool IsNotificationRequired(this ManifestKind kind)
        {
            switch (kind)
            {
                case ManifestKind.Conversation:
                case ManifestKind.Shared:
                case ManifestKind.Message:
                    return true;
                default:
                    return false;
            }
        }

        public static bool HasCollectionSecurity(this ManifestKind kind)
        {
            switch (kind)
            {
                case ManifestKind.Conversation:
                case ManifestKind.Shared:
                case ManifestKind.Message:
                    return true;
                default:
                    return false;
            }
        }
    }
}
