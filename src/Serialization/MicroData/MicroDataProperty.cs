namespace Serialization.MicroData
{
	/// <summary>
	///		Provide a structured container for MicroData property
	///		properties (eg: property = jobcode) on an element.
	/// </summary>
	public class MicroDataProperty
	{
		/// <summary>
		/// Property name; several entries may share it, for example one per keyword.
		/// </summary>
		public string itemprop;
		public string outerhtml;
		public string text;
		public MicroDataElement item;
	}
}
