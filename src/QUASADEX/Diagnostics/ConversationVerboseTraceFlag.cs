/*
 * Declares twenty-five empty classes, none deriving from another. Each is an unrelated type, so a
 * check against one never matches any other.
 */
namespace QUASADEX.Diagnostics
{
    /// <summary>
    /// Not a base for the classes that follow; like each of them, it derives only from object.
    /// </summary>
    public class ConversationVerboseTraceFlag
	{ }

	public class ConversationInsertTraceFlag
	{ }

	public class ConversationChannelTraceFlag
	{ }

	public class ConversationJournalTraceFlag
	{ }

	public class ConversationItemStateTraceFlag
	{ }

    /// <summary>
    /// Separate from ConversationItemStateTraceFlag; neither of the two derives from the other.
    /// </summary>
    public class ConversationItemObjectStateTraceFlag
    {  }

	public class ConversationItemEventsTraceFlag
	{ }

	public class ConversationItemMountingTraceFlag
	{ }

	/// <summary>
	/// Stands apart from ConversationChannelTraceFlag, as do the other Channel classes here; none
	/// of them inherits from it.
	/// </summary>
	public class ConversationChannelEventsTraceFlag
	{ }

	public class ConversationChannelStateTraceFlag
	{ }

	public class ConversationChannelReadingTraceFlag
	{ }

	public class ConversationItemContentTraceFlag
	{ }

	public class ConversationItemLoadingTraceFlag
	{ }

	public class ConversationSavingTraceFlag
	{ }

	public class ConversationCurrentTraceFlag
	{ }

	public class ConversationMergeTraceFlag
	{ }

	public class ConversationManagerStateTraceFlag
	{ }

	public class ConversationManagerEventsTraceFlag
	{ }

	public class ConversationManagerInsertTraceFlag
	{ }

	public class ConversationManagerPublicationTraceFlag
	{ }

	public class ConversationChannelAttachTraceFlag
	{ }

	public class ConversationPublicationTraceFlag
	{ }

	public class ConversationDatabaseTraceFlag
	{ }

	public class ConversationMailTraceFlag
	{ }

	public class ConversationNotificationsTraceFlag
	{ }
}
