/*
 * Executes chain commands. An open goes through ChainOpenOperation with a ChainManager created on
 * first use. A read converts the command's chain to a handle and reads it with default parameters.
 * A write goes through ChainWriteOperation. Initialize must be called before any open, because
 * Manager depends on the Lazy it creates.
 */
using System;
using System.Collections.Generic;

using Common;

using QUASADEX.Catalog;
using QUASADEX.Catalog.Operations;
using QUASADEX.Commands;
using QUASADEX.Commands.Chain;
using QUASADEX.Interfaces;
using QUASADEX.Interfaces.Factory;

namespace QUASADEX.Catalog
{
	/// <summary>
	/// Defines a component for performing chain resource
	/// operations.
	/// </summary>
	public class ChainController : IChainController
	{
		/// <summary>
		/// Null until Initialize runs; the Lazy delays building the ChainManager until Manager is
		/// first read.
		/// </summary>
		private Lazy<ChainManager> _manager;

		/// <summary>
		/// Each converter property resolves its service from ObjectFactory on every access and
		/// caches nothing.
		/// </summary>
		protected Interfaces.Converter.IAnchorConverter AnchorConverter
		{
			get
			{
				return (ObjectFactory.GetService<Interfaces.Converter.IAnchorConverter>());
			}
		}
		protected Interfaces.Converter.IChainConverter ChainConverter
		{
			get
			{
				return (ObjectFactory.GetService<Interfaces.Converter.IChainConverter>());
			}
		}
		protected Interfaces.Converter.IContentConverter ContentConverter
		{
			get
			{
				return (ObjectFactory.GetService<Interfaces.Converter.IContentConverter>());
			}
		}
		protected Interfaces.Converter.IStorageConverter StorageConverter
		{
			get
			{
				return (ObjectFactory.GetService<Interfaces.Converter.IStorageConverter>());
			}
		}
		
		public IEnumerable<Type> GetCommands()
		{
			return (new QUASADEX.Configuration.CommandTypeSets.ChainCommandTypeSet().GetTypes());
		}
		public object Initialize(IExecutionTarget et)
		{
			// The lambda captures et; calling Initialize again replaces the Lazy, and a later
			// Manager read builds a new manager.
			_manager = new Lazy<ChainManager>(() => new ChainManager(et));
			return (null);
		}
		protected ChainManager Manager
		{
			// Throws NullReferenceException if Initialize has not been called.
			get { return (_manager.Value); }
		}
		protected virtual IChainHandle ExecuteChainOpen(
			IExecutionContext ec,
			ChainOpenCommand node)
		{
			return (new ChainOpenOperation(ec)
				.WithManager(this.Manager)
				.WithNode(node)
				.Execute());
		}
		protected virtual ChainBlockCollection ExecuteChainRead(
			IExecutionContext ec,
			ChainReadCommand node)
		{
			var c = this.ChainConverter.ConvertToChainHandle(ec, node.Chain);
			// No read options are set, so the read uses the defaults of ChainReadParameters.
			var o = new ChainReadParameters
			{
			};

			return (c.Read(o));
		}
		protected virtual object ExecuteChainWrite(
			IExecutionContext ec,
			ChainWriteCommand node)
		{
			return (new ChainWriteOperation(ec)
				.WithNode(node)
				.Execute());
		}
	}
}
