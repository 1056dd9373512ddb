/*
 * Converts a publication write request into CUBE attach parameters. The action defaults to
 * "attach", is lower-cased and picks the branch. Attach carries content, a content key and
 * access-control entries built from the reader, writer and owner lists. Detach needs only a
 * supplied content key, and any other action throws ArgumentException.
 */
using DRATAVEL.Data;
using DORLERIA.Repositories.Data;
using Common;
using System;
using System.Collections.Generic;

namespace DORLERIA.Drivers.CUBE.Converters
{
    internal class ParameterConverter: object
    {
		public AttachParameters ConvertAttachParameters(PublicationWriteParameters argument)
		{
			AttachParameters retval = new AttachParameters();
			retval.ContentType = argument.ContentType;
			// A missing attachment index defaults to ".".
			retval.Index = argument.AttachmentIndex ?? ".";
			switch (ValidateAction(argument.Action))
			{
			case "attach":
				retval.ActionCode = AttachAction.Attach;
				retval.Content = ValidateContent(argument.Content);
				// Without an explicit key the content's SHA-256 becomes the key, so identical
				// content gets the same key.
				retval.ContentKey = argument.ContentKey ?? retval.Content.ToSHA256();
				retval.AccessControl = ValidateAccessControl(argument);
				break;
			case "detach":
				retval.ActionCode = AttachAction.Detach;
				// Detach carries no content, so the key must be given; a null key throws
				// ArgumentException.
				retval.ContentKey = ValidateKey(argument.ContentKey);
				break;
			default:
				throw new ArgumentException("E4448-04: publication action " + argument.Action.Quote(QuoteFormat.None) + " was not supported.");
			}
			return retval;
		}

		private byte[] ValidateKey(byte[] argument)
		{
            argument = argument ?? throw new ArgumentException("E4448-05: binary key required.");
            return argument;
		}

		/// <summary>
		/// Entries come in reader, writer, owner order; a name in two lists gets one entry per
		/// privilege.
		/// </summary>
		private AttachmentAccessControl ValidateAccessControl(PublicationWriteParameters argument)
		{
			AttachmentAccessControl retval = new AttachmentAccessControl();
			retval.Entries = new List<AccessControlEntry>();
			retval.Entries.AddRange(ConvertAccessControlEntries(argument.Readers, AccessPrivilege.Read));
			retval.Entries.AddRange(ConvertAccessControlEntries(argument.Writers, AccessPrivilege.Write));
			retval.Entries.AddRange(ConvertAccessControlEntries(argument.Owners, AccessPrivilege.Owner));
			return retval;
		}

		/// <summary>
		/// Iterator; a null list yields no entries instead of failing.
		/// </summary>
		private IEnumerable<AccessControlEntry> ConvertAccessControlEntries(IEnumerable<string> names, AccessPrivilege privilege)
		{
			if (names != null)
			{
				foreach (string name in names)
				{
					yield return new AccessControlEntry
					{
						Privilege = privilege,
						UserName = name
					};
				}
			}
		}

		private byte[] ValidateContent(byte[] content)
		{
			return content;
		}

		private string ValidateAction(string action)
		{
			// A null action means attach; e.g. "Detach" becomes "detach" (ToLower uses the current
			// culture).
			return (action ?? "attach").ToLower();
		}
	}
}
