/*
 * Holds a source key and a tag set, with fluent methods that add tags and return the same
 * instance.
 */
using Common;
using System.Collections.Generic;

namespace MIF.Data
{
	public class MISourceParameters
	{
		public string Key;
		public HashSet<string> Tags;

        public MISourceParameters WithTags(IEnumerable<string> tags)
		{
			if(tags != null)
            {
				foreach (var tag in tags)
					this.WithTag(tag);
			}
			return this;
		}

		public MISourceParameters WithTag(string tag)
		{
			// The set is created on the first add, so Tags stays null until a tag arrives.
			// Duplicate tags collapse, and a null list passed to WithTags adds nothing.
			this.Tags = this.Tags ?? new HashSet<string>();
			this.Tags.Add(tag);
			return this;
		}

	}
}
