namespace QUASADEX.Handles
{
	using QUASADEX.Interfaces;

	/// <summary>
	/// Serves as base for handles that refer to objects that exists or not.
	/// </summary>
	public abstract class ObjectHandle :
		Handle,
		IHandleObject
	{
		/// <summary>
		/// Indicates that the referred object exists.
		/// </summary>
		public abstract bool Exists { get; }

		/// <summary>
		/// The path descriptor of the referred object.
		/// </summary>
		public abstract string[] Path { get; }

		/// <summary>
		/// Initialize a new instance.
		/// </summary>
		/// <param name="et">The execution target that serves as endpoint.</param>
		public ObjectHandle(IExecutionTarget et) : base(et)
		{
		}

		/// <summary>
		/// Initializes a new instance.
		/// </summary>
		/// <param name="dependency">The original asset requestor this new instance depends on.</param>
		public ObjectHandle(IHandle dependency) : base(dependency)
		{
		}
	}
}
