/*
 * Pairs a request path with the handler type that serves it.
 */
using System;

namespace Communication.Interfaces
{
	public class HttpHandlerMapping
	{
		public string				Path					{ get; set; }
		public Type					HandlerType				{ get; set; }
	}
}
