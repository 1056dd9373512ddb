/*
 * Component record with key, type identifier, tags and class. Its attributes give the key and tags
 * cell templates and hide the type identifier column.
 */
using MIF.Data.Attributes;
using System.Collections.Generic;

namespace MIF.Data
{
	/// <summary>
	/// Component information
	/// </summary>
    public class MIComponent
	{
		[MICellTemplate("segment-name")]
		public string Key;
		[MIColumnHidden]
		public string TypeIdentifier;
		[MICellTemplate("tag-list")]
		public List<string> Tags;
        public string ComponentClass;
    }
}
