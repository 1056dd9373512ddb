/*
 * Tracks an anchor's participant entries by key index, ignoring case, and marks which entries
 * survive an access-control change. A caller opens a change with BeginAction, passes each
 * recipient to Apply, then closes it with EndAction. Keep flags must be read before EndAction,
 * because it resets every flag to false. Calling BeginAction while an action is open throws, and
 * so do Apply and EndAction when none is open. The dictionary and the active action are only
 * touched under the dictionary's lock.
 */
using QUASADEX.Anchors.Abstract;
using QUASADEX.Commands.Security;
using QUASADEX.Interfaces;
using Cube;
using System;
using System.Collections.Generic;
using System.Linq;

namespace QUASADEX.Anchors.Attachments
{
	internal class ParticipantCollection
	{
		private readonly Dictionary<String, ParticipantEntry> _entries;
		private AccessControlAction? _activeaction;

		public IAnchorSecurityContext Context { get; }
		/// <summary>
		/// Returns a copy taken under the lock, so callers can enumerate while other threads add or
		/// clear entries.
		/// </summary>
		public IEnumerable<ParticipantEntry> Entries { get { lock (_entries) { return _entries.Values.ToList(); } } }
		/// <summary>
		/// Enumerating builds each entry's participant on first use, which calls
		/// Context.ResolveIdentity for that entry.
		/// </summary>
		public IEnumerable<IParticipant> Participants { get => Entries.Select(e => e.Participant); }

		public ParticipantCollection(IAnchorSecurityContext context)
		{
			Context = context;
			_entries = new Dictionary<String, ParticipantEntry>(
				StringComparer.InvariantCultureIgnoreCase);
		}

		public Boolean TryGetValue(String keyid, out ParticipantEntry entry)
		{
			lock (_entries) 
			{ 
				return _entries.TryGetValue(keyid, out entry); 
			}
		}

		public void Add(ParticipantEntry entry)
		{
			lock (_entries) 
			{
				// Dictionary.Add throws on a duplicate index, including one that differs only in
				// case.
				_entries.Add(entry.Index, entry); 
			}
		}

		public void Clear()
		{
			lock (_entries) 
			{ 
				_entries.Clear(); 
			}
		}

		public void BeginAction(AccessControlAction caction)
		{
			lock (_entries)
			{
				if (_activeaction == null)
				{
					_activeaction = caction;
				}
				else
				{
					throw new InvalidOperationException("E3595-11: action is already active.");
				}

				foreach (var entry in _entries.Values)
				{
					// The owner's entry, matched by KeyID, is always kept whatever the action.
					if (String.Equals(entry.Index, Context.Owner.KeyID, StringComparison.InvariantCultureIgnoreCase))
					{
						entry.Keep = true;
					}
					else
					{
						// For Replace every non-owner entry starts unkept, so only recipients
						// later passed to Apply survive; Grant and Revoke start with every entry
						// kept.
						entry.Keep = AccessControlAction.Replace != caction;
					}
				}
			}
		}

		/// <summary>
		/// Apply the action to a recipient.  This method returns TRUE only if the recipient 
		/// has no entry yet and the active action grants access.  This means that an 
		/// attachment must be created to satisfy the needs of this recipient.
		/// </summary>
		/// <param name="recipient">the recipient to apply this change</param>
		/// <returns>TRUE that an entry must be created, otherwise FALSE</returns>
		public Boolean Apply(IPrincipalHandle recipient)
		{
			var result = false;

			lock (_entries)
			{
				if (_activeaction == null)
				{
					throw new InvalidOperationException("E3595-13: action is not active.");
				}

				ParticipantEntry entry; var action = _activeaction.Value;

				// Example with Grant active: an unknown recipient returns true so the caller
				// creates an attachment, while a known one is only marked kept.
				if (!_entries.TryGetValue(recipient.KeyID, out entry))
				{
					if (IsGrant(action))
					{
						result = true;
					}
				}
				else
				{
					if (IsGrant(_activeaction.Value))
					{
						entry.Keep = true;
					}
					else if (IsRevoke(action) && Context.Owner != recipient)
					{
						entry.Keep = false;
					}
					else
					{
						entry.Keep = true;
					}
				}
			}

			return result;
		}

		public void EndAction()
		{
			lock (_entries)
			{
				if (_activeaction != null)
				{
					_activeaction = null;

					foreach (var entry in _entries.Values)
					{
						// Clearing every flag means Keep only carries meaning between BeginAction
						// and EndAction.
						entry.Keep = false;
					}
				}
				else
				{
					throw new InvalidOperationException("E3595-12: action is not active.");
				}
			}
		}

		private Boolean IsGrant(AccessControlAction action)
		{
			// Replace counts as a grant, so each recipient named in a replace either gets a new
			// attachment or keeps its existing one.
			return AccessControlAction.Grant == action || AccessControlAction.Replace == action;
		}

		private Boolean IsRevoke(AccessControlAction action)
		{
			return AccessControlAction.Revoke == action;
		}
	}
}
