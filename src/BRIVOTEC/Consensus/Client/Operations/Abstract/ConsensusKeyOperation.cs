/*
 * Base class for operations bound to one consensus key. The key must be non-null at construction
 * and cannot change afterwards.
 */
using BRIVOTEC.Consensus.Data;
using System;

namespace BRIVOTEC.Consensus.Client.Operations.Abstract
	{
	public abstract class ConsensusKeyOperation: Operation
		{
		public ConsensusKey					Key			{get;}

		protected ConsensusKeyOperation(ConsensusKey key)
			{
			Key				= key ?? throw new ArgumentNullException(nameof(key));
			}
		}
	}
