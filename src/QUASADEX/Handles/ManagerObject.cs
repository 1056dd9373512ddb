namespace QUASADEX.Handles
{
	using QUASADEX.Interfaces;

	/// <summary>
	/// Serves as base for all handles that can have a label.
	/// </summary>
	public abstract class ManagerObject :
		Handle,
		IHandleObjectWithLabel
	{
		/// <summary>
		/// Gets or sets the label of this handle. Must be globally unique.
		/// </summary>
		public string Label { get; set; }

		/// <summary>
		/// Initialize a new instance.
		/// </summary>
		/// <param name="et">The execution target that serves as endpoint.</param>
		public ManagerObject(IExecutionTarget et) : base(et)
		{
		}

		/// <summary>
		/// Initialize a new instance.
		/// </summary>
		/// <param name="other">The object this handle is based on, typically an asset requestor.</param>
		public ManagerObject(IHandle other) : base(other)
		{
		}
	}
}
