/*
 * Request handler that only passes the dispatcher it is given to its base handler class.
 */
using DRATAVEL.Network.Abstract;

namespace DRATAVEL.Network
{
	public class DRATAVELWebHandler
		:
		DRATAVELHttpHandlerBase ,
		Communication.Interfaces.IHttpAsyncHandler
	{
		public DRATAVELWebHandler(IWebDispatcher dispatcher)
			: base(dispatcher)
		{
		}
	}
}
