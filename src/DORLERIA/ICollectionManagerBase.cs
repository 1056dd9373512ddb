/*
 * Declares the base collection manager contract, which adds certificates and a repository monitor
 * to namespace IO, disposal and service lookup. IWorkspace extends it with inventory state, a host
 * URI and key, status and close events, and asynchronous Register and Close.
 */
using System;
using System.Threading.Tasks;

using DORLERIA.Changes;
using DORLERIA.Collections.Data;
using DORLERIA.Collections.Inventory;
using DORLERIA.Dashboard;
using DORLERIA.Messages.Data;
using DORLERIA.Publications;
using DORLERIA.Publications.Data;

using Common.Stateful;

using Security.Context;



namespace DORLERIA
	{
	public interface ICollectionManagerBase : INamespaceIO, IDisposable, IServiceProvider
		{
		DORLERIA.Security.ICertificateManager Certificates { get; set; }

		DORLERIA.Repositories.IRepositoryMonitor Repositories { get; }

		}


	public interface IWorkspace : ICollectionManagerBase, INamespaceIO, IDisposable, IServiceProvider
		{
		bool IsInventoryAvailable { get; }
		bool IsInventoryMounted { get; }

		string ApplicationHostURI { get; set; }

		string WorkspaceKey { get; }

		event InventoryStatusEventHandler InventoryStatusChanged;
		event EventHandler WorkspaceClosed;


		Task Register(object argument);

		Task Close();
		}
	}
