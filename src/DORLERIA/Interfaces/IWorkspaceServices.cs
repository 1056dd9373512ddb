/*
 * Provides workspace extensions of type T, optionally built by a supplied factory.
 */
using System;


namespace DORLERIA.Interfaces
	{
	public interface IWorkspaceServices
		{
		T GetExtension<T>(Func<ICollectionManagerBase, T> factory = null);
		}
	}
