namespace QUASADEX.Extensions
{
	using System;
	using System.Collections.Generic;
	using System.Linq;

	using QUASADEX.Commands;
	using QUASADEX.Commands.Errors;
	using static QUASADEX.Converter.CommonConverters;

	using Common;

	/// <summary>
	/// Provides extensions to <see cref="QUASADEX.Commands.CommandRequest"/>
	/// and <see cref="QUASADEX.Commands.CommandResult"/>.
	/// </summary>
	public static class CommandExtensions
	{
		/// <summary>
		/// Prepends the specified session identifier to the message X/Y sender vector.
		/// </summary>
		/// <param name="m">The message to modify.</param>
		/// <param name="sender">The session identifier to prepend, usually the identifier of the sender.</param>
		public static void PrependSender(this CommandMessage m, SessionIdentifier sender)
		{
			// Prepending is skipped when the sender is already first, so repeated hops through the
			// same session do not stack duplicates.
			if (!MatchFirstSender(m, sender))
			{
				var senders = new[] { sender };

				// The sender goes in front of the existing array, which becomes a new array.
				m.Senders = m.Senders != null
					? senders.Concat(m.Senders).ToArray()
					: senders;
			}
		}

		/// <summary>
		/// Checks whether the last sender of the command message X/Y refers
		/// to the specified session identifier.
		/// </summary>
		/// <param name="m">The message to modify.</param>
		/// <param name="sender">The session identified to compare with.</param>
		/// <returns>True if the last sender identifier matches, otherwise False.</returns>
		public static bool MatchFirstSender(this CommandMessage m, SessionIdentifier sender)
		{
			// A null or empty sender list never matches.
			if (m.Senders == null || !m.Senders.Any())
			{
				return false;
			}
			else
			{
				return m.Senders[0].Equals(sender);
			}
		}

		/// <summary>
		/// Indicates that the well-known recipient matches the session identifier specified.
		/// </summary>
		/// <param name="m">The message to compare.</param>
		/// <param name="recipient">The expected recipient identifier.</param>
		/// <returns>True if the first remaining recipient is the one specified, otherwise False.</returns>
		public static bool MatchFirstRecipient(this CommandMessage m, SessionIdentifier recipient)
		{
			// A null or empty recipient list matches any recipient, so a message with no routing
			// left is accepted by whoever receives it.
			if (m.Recipients == null || !m.Recipients.Any())
			{
				return true;
			}
			else
			{
				return m.Recipients[0].Equals(recipient);
			}
		}

		/// <summary>
		/// Pulls the leading well-known identifier from the command message X/Y routing vector.
		/// </summary>
		/// <param name="m">The well-known identifier to pull.</param>
		public static void SkipRecipient(this CommandMessage m)
		{
			if (m.Recipients != null && m.Recipients.Any())
			{
				// A new array without the first recipient is assigned, and when no recipients are
				// left nothing changes.
				m.Recipients = m.Recipients.Skip(1).ToArray();
			}
		}

		/// <summary>
		/// Tries to extract an exception from the result casting mismatches and errors into
		/// exception object.
		/// </summary>
		/// <param name="cr">The command result from which to extract the exception object.</param>
		/// <returns>The exception object derived from casting mismatches and errors, if any.</returns>
		public static Exception ExtractException(this CommandResult cr)
		{
			if (cr.HasErrors)
			{
				// Error infos take priority over exceptions in the items, and all error infos are
				// converted together.
				if (0 < (from item in cr.Items.OfType<ErrorInfo>() select item).Count())
				{
					return ErrorInfoConverter.ConvertToException(cr.Items.OfType<ErrorInfo>());
				}
				else if (0 < (from item in cr.Items.OfType<Exception>() select item).Count())
				{
					return new AggregateException("E2473-32: command result errors.", cr.Items.OfType<Exception>());
				}
				else
				{
					// A failure with neither error infos nor exceptions still yields an exception,
					// so callers can rely on non-null whenever HasErrors is set.
					return new Exception("E2473-33: command result failed with no error infos.");
				}
			}
			else
			{
				return null;
			}
		}

		/// <summary>
		/// Produces debug string.
		/// </summary>
		/// <param name="m">The message.</param>
		/// <returns>The debug string.</returns>
		public static string ToDebugString(this CommandMessage m)
		{
			var result = new Dictionary<string,string>();

			result.Add("Type", m.GetType().Name.SQLIDQuote());
			result.Add("CallIdentifier", m.CallIdentifier?.ToString() ?? "");
			result.Add("MessageIdentifier", m.MessageIdentifier?.ToString() ?? "");

			// Sender and recipient identifiers are shown in their 7-bit string form, and an empty
			// string is used when there are none.
			result.Add("Senders", m.Senders?.Select(e => e.Data.To7String()).ToSeparatorList() ?? "");
			result.Add("Recipients", m.Recipients?.Select(e => e.Data.To7String()).ToSeparatorList() ?? "");
			result.Add("ServiceIdentifiers", m.ServiceIdentifier);

			if (m is CommandRequest r)
			{
				result.Add("Command", r.Command?.GetType().FullName.SQLIDQuote());
			}
			else if (m is CommandResult q)
			{
				result.Add("Result", q.Items.ToSeparatorList(", "));

				if (q.IsTerminated)
				{
					result.Add("Terminated", "yes");
				}
			}

			// Each key is padded to 20 characters, so the lines line up. For example, "Type"
			// followed by 16 spaces, then ": ", then the value.
			return result.Select(e => string.Format("{0,-20}: {1}", e.Key, e.Value)).ToSeparatorList("\n");
		}
	}
}
