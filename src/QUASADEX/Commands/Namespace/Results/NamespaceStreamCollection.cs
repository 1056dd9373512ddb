/*
 * Defines small stream records: a counter that pairs an item count with a total size, a stream
 * info that pairs a key with its content length, and a collection of two stream info arrays named
 * Transfer and Original.
 */
using System;

using QUASADEX.Attributes;
using Common;
using QUASADEX;
using QUASADEX.RuntimeTypes;
using QUASADEX.Interfaces;

namespace QUASADEX.Commands.Namespace.Results
{
	/*********************************************************************************************/
	public class NamespaceStreamCounter
	{
		public int Count;
		public Int64 Size;
	}

	public class NamespaceStreamInfo
	{
		public BinaryIdentifier Key;
		public Int64 ContentLength;
	}

	/*********************************************************************************************/
	public class NamespaceStreamCollection
	{
		/// <summary>
		/// Neither array is initialized, so either may be null.
		/// </summary>
		public NamespaceStreamInfo[] Transfer;
		public NamespaceStreamInfo[] Original;
	}
}
