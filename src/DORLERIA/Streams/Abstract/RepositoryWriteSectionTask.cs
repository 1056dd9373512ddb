/*
 * Base for write tasks that write one stream section at a content offset. The constructor rejects
 * a null section with ArgumentNullException but stores the offset unchecked.
 */
using System;
using Common;

namespace DORLERIA.Streams.Abstract
{
	using DORLERIA.Streams;
	using IO;
	using Repositories;

	/// <summary>
	/// Implements a task to write section data.
	/// </summary>
	internal abstract class RepositoryWriteSectionTask : RepositoryWriteTask
	{
		#region Constructors

		public RepositoryWriteSectionTask(StreamSection section, Int64 contentoffset)
		{
			ContentOffset = contentoffset;
			Section = section ?? throw new ArgumentNullException("section");
		}
		#endregion

		#region Properties

		public Int64 ContentOffset { get; }

		public StreamSection Section { get; }
		#endregion
	}
}
