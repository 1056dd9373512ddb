using Common;

namespace DORLERIA.Streams.Abstract
{
	using Diagnostics;
	using IO;
	using Repositories;

	/// <summary>
	/// This is the base class for all repository-based read tasks.
	/// </summary>
	internal abstract class RepositoryReadTask : RepositoryTask<RepositoryReadResult>
	{
		#region Constructors

		protected RepositoryReadTask()
		{
		}
		#endregion
	}
}
