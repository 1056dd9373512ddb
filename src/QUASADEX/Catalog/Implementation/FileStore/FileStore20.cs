/*
 * Adapts a file-store base class to the handle, reference-count, dependency and execution-target
 * contracts. The constructor needs a non-null target, gets its ID by registering with the target's
 * handle table, and defers serializer creation until first use. AddRef and Close change the count
 * atomically, and the Close that reaches zero runs OnClosing, which closes the dependencies and
 * releases the handle.
 */
using System;
using System.Collections.Generic;

using QUASADEX.Interfaces;
using QUASADEX.Handles;
using QUASADEX.Serialization;


namespace QUASADEX.Catalog.Implementation.FileStore
{
	/*
		Class  - FileStore20
		Design - Apply manager-object behaviors to an existing file-store utility.
	*/
	public abstract class FileStore20: DORLERIA.Storage.FileStore, QUASADEX.Interfaces.IHandleObject, QUASADEX.Interfaces.IHandle, QUASADEX.Interfaces.IReferenceCountedObject, QUASADEX.Interfaces.IObjectWithExecutionTarget, QUASADEX.Interfaces.IObjectWithStereoType
	{
		/// <summary>
		/// Starts at zero, so IsClosed is true until the first AddRef; it is volatile so the
		/// property reads see values written by the Interlocked calls.
		/// </summary>
		volatile int                        _refcount;
		private readonly Lazy<CRSerializer> _serializer;

		public abstract StereoType GetKind();

		private HandleDependencyCollection Dependencies { get; }
		public IExecutionTarget Target { get; }
		public long ID { get; }
		public bool IsClosed { get { return _refcount == 0; } }
		public int RefCount { get { return _refcount; } }

		protected CRSerializer                 ObjectSerializer { get { return   _serializer.Value; } }
		protected IExecutionTargetHandles      TargetHandles    { get { return this.Target as IExecutionTargetHandles; } }

		public FileStore20(IExecutionTarget target)
		{
			Target       = target ?? throw new ArgumentNullException();
			Dependencies = new HandleDependencyCollection();
			// The handle table comes from casting the target, which yields null when the target
			// lacks IExecutionTargetHandles, so such a target fails here.
			ID           = TargetHandles.GetHandle(this);
			_serializer  = new Lazy<CRSerializer>(CreateSerializer);
		}
		private CRSerializer CreateSerializer() { return CRSerializerExtensions.CreateSerializer(Target); }

		public void AddDependOn(object other) { Dependencies.Add(other); }
		public void RemoveDependOn(object other) { Dependencies.Remove(other); }
		public IEnumerable<object> QueryDependencies() => Dependencies.Query();
		public void AddRef() { System.Threading.Interlocked.Increment(ref _refcount); }
		/// <summary>
		/// Only the call that takes the count from one to zero runs OnClosing.
		/// </summary>
		public void Close() { if (System.Threading.Interlocked.Decrement(ref _refcount) == 0) OnClosing(); }
		public virtual object GetService(Type serviceType) { return serviceType.IsAssignableFrom(GetType())? this: null; }

		protected virtual void OnClosing() { Dependencies.Close(); TargetHandles.ReleaseHandle(this); }
	}
}
