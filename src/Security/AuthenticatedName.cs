/*
 * Base class of the name claims; ToString prints, for example, GroupMembership(b.c).
 */
using Serialization;
namespace Security
{
	public abstract class AuthenticatedName
	{
		[BERSerialization(1)]
		public string Name;

		public override string ToString()
		{
			return GetType().Name + "(" + Name + ")";
		}
	}
}
