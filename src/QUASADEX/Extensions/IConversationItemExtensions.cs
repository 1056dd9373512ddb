namespace QUASADEX.Extensions
{
	using System.Linq;
	using System.Text;

	using Common;
	using QUASADEX.ContentTypes;
	using QUASADEX.Commands.Conversation;
	using QUASADEX.Interfaces;
	using QUASADEX.StereoTypes.Conversation;
	using QUASADEX.Interfaces.Conversation;

	/// <summary>
	/// Provides extensions to conversation items and elements.
	/// </summary>
	public static class IConversationItemExtensions
	{
		/// <summary>
		/// Reports the that the item is about to be used.
		/// </summary>
		/// <param name="cv">The item to use.</param>
		/// <param name="usecase">The use-case or reason.</param>
		public static void ReportItemUsed(this IConversationItem cv, object usecase = null)
		{
		}

		/// <summary>
		/// Produces a debug dump.
		/// </summary>
		/// <param name="item">The conversation item.</param>
		/// <returns>The debug dump.</returns>
		public static string ToDebugString(this IConversationItem item)
		{
			var result = new StringBuilder();

			result.AppendLine("publication " + item.PublicationKey);

			foreach (var entry in item.Entries)
			{
				result.AppendFormat("- {0,-30}", entry.Title);
				// Content keys are written in their 7-bit string form.
				result.Append(" " + entry.ContentKey.To7String());
				result.AppendFormat(" [{0,-30}]", entry.GetType().Name);
				// Fixed-width columns keep the entries aligned in the dump.
				result.AppendFormat(" [{0,-16}]", entry.ElementState);
				result.AppendFormat(" [{0,-16}]", entry.Origins.ToSeparatorList());
				result.AppendLine();
			}

			return result.ToString();
		}

		/// <summary>
		/// Indicates that the entity is a conversation invitation.
		/// </summary>
		/// <param name="element">The entity to check.</param>
		/// <returns>Indicates that the entity is an invitation.</returns>
		public static bool IsInvitation(this IConversationElement element)
		{
			// An element is an invitation when any of its kinds is a primary publication kind.
			return element.Kinds.Any(c => c is ConversationPrimaryPublicationKind);
		}

		/// <summary>
		/// Indicates that the entity has a kind of the specified type.
		/// </summary>
		/// <param name="element">The entity to check.</param>
		/// <returns>Indicates that the entity has a kind of the specified type.</returns>
		public static bool IsKindOf<T>(this IConversationElement element)
		{
			return element.Kinds.Any(e => e is T);
		}
	}
}
