using Common;

namespace DORLERIA.Streams.Abstract
{ 
	/// <summary>
	/// This is the base class for all repository-based write tasks.
	/// </summary>
	public abstract class RepositoryWriteTask : RepositoryTask<IO.RepositoryWriteResult>
	{
		#region Constructors

		public RepositoryWriteTask()
		{
		}
		#endregion
	}
}
