using System;
using System.Threading.Tasks;
using BRIVOTEC.Consensus.Client.Operations.Abstract;
using BRIVOTEC.Network;

namespace BRIVOTEC.Consensus.Client.Abstract
	{
	/// <summary>
	/// The client node an operation runs on: it sends the operation's messages, runs nested
	/// operations and is told when the operation is done.
	/// </summary>
	public interface IOperationContext
		{
		NetworkAddress						Address				{get;}

		NetworkAddress[]					ContingentNodes		{get;}

		QuotaManager						QuotaManager		{get;}

		bool								IsProcessing		{get;}

		Task<Operation> Execute(Operation operation);

		void Synchronize(Action action);

		NetworkAddress SelectNode(params NetworkAddress[] addresses);

		void Send(Operation operation,Message message);

		void Done(Operation operation);
		}
	}
