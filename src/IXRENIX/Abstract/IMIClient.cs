/*
 * Declares a query source that can also connect asynchronously to a named destination.
 */
using System;
using System.Threading.Tasks;
using Common;
using MIF;

namespace IXRENIX.Abstract
{
	[ObjectFactory]
	public interface IMIClient : IMISource
	{
		Task Connect(String destination);
	}
}
