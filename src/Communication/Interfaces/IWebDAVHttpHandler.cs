/*
 * Handler configuration contracts: an untyped namespace binding, a service provider binding, and
 * in the second version an application source factory and a style key.
 */
using System;
using Common;

namespace Communication.Interfaces
{
	public interface IWebDAVHttpHandler
	{
		object NamespaceBinding { get; set; }
	}

	[ObjectFactory()]
	public interface IWebDAVHttpHandlerV1
	{
		IServiceProvider Binding { get; set; }
	}

	[ObjectFactory()]
	public interface IWebDAVHttpHandlerV2 : IWebDAVHttpHandlerV1
	{
		Func<object> ApplicationSource { get; set; }
		string PresentationStyleKey { get; set; }
	}
}
