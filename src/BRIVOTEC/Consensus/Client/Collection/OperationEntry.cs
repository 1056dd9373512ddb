/*
 * Holds a set of operations guarded by a lock on the set itself. Readers get a snapshot list, and
 * removal reports whether the set is now empty.
 */
using BRIVOTEC.Consensus.Client.Operations.Abstract;
using Common;
using System.Collections.Generic;
using System.Linq;

namespace BRIVOTEC.Consensus.Client.Collection
	{
	internal class OperationEntry
		{
		private readonly HashSet<Operation>	_operations;

		public OperationEntry()
			{
			_operations				= new HashSet<Operation>();
			}

		public IEnumerable<Operation>	Operations	=> GetOperations();

		public void						Add(Operation operation)
			{
			lock (_operations)
				{
				_operations.Add(operation);
				}
			}

		public bool						Remove(Operation operation)
			{
			lock (_operations)
				{
				_operations.Remove(operation);
				// The result reflects only the count after removal, so removing an operation that
				// was never added still returns true when the set is empty.
				return _operations.Count == 0;
				}
			}

		private IEnumerable<Operation>	GetOperations()
			{
			lock (_operations)
				{
				// The copy is returned so that callers can enumerate without holding the lock
				// while other threads add or remove operations.
				return _operations.ToList();
				}
			}
		}
	}
