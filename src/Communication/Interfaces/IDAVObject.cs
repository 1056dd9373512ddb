/*
 * Read-only view of a storage entry: state flags, timestamps, identity, content type and size.
 * Path is an array of name segments, and FileSize is nullable.
 */
using System;
using System.IO;

namespace Communication.Interfaces
{
	public interface IDAVObject
	{
		bool IsCollection { get; }
		bool IsRoot { get; }
		bool IsFile { get; }
		bool IsExisting { get; }
		bool IsReadOnly { get; }
		
		DateTime CreationTime { get; }
		DateTime ChangeTime { get; }
		string Author { get; }
		string Name { get; }
		string ETag { get; }
		string[] Path { get; }
        string ContentType { get; }
        long? FileSize { get; }
	}
}
