/*
 * Wraps an arbitrary handler object in an IHttpHandlerWrapper chosen by the interfaces it
 * implements. HttpHandlerWrapper is the base for the concrete wrappers; its default Prefix,
 * GetService and Process return nothing or refuse, so subclasses override what they support.
 * HttpHandlerWrapperFactory resolves route handlers, clones cloneable web handlers, picks a
 * wrapper and records the final handler type.
 */
using System;
using System.Web;
using Communication.Interfaces;
using Communication.Interfaces.HTTP;

namespace Communication.Server.HTTP
{
    internal abstract class HttpHandlerWrapper : IHttpHandlerWrapper
    {
        /// <summary>
        /// Reading gives null, and assigning throws InvalidOperationException unless a subclass
        /// overrides the property.
        /// </summary>
        public virtual string Prefix { get { return null; } set { throw new InvalidOperationException("E2080-13: HTTP wrapper cannot assign a prefix to [" + this + "]."); } }
        public Type HandlerType { get; set; }

        protected HttpHandlerWrapper()
        {

        }

        public virtual object GetService(Type stype)
        {
            return null;
        }

        public virtual void Process(HttpContextBase context, IWebBrowserSession session, string hpath)
        {
            throw new NotSupportedException("E2943-03: HTTP handler [" + this + "] does not support synchronous execution.");
        }
    }

    public class HttpHandlerWrapperFactory : IHttpHandlerWrapperFactory
    {
        public IHttpHandlerWrapper Create(object handler, object argument)
        {
            IHttpHandlerWrapper wrapper = null;
            // The argument must be an HttpContextBase or null, because any other type fails the
            // cast with InvalidCastException.
            HttpContextBase context = (HttpContextBase)argument;

            if (null == handler)
                throw new ArgumentException("E2692-02: HTTP wrapper requires handler argument.");

            // A route handler is replaced by the handler it produces for this context before any
            // type checks, so the checks below see the resolved handler.
            IRouteHandler route = handler as IRouteHandler;
            if (null != route)
                handler = route.GetHttpHandler(new RequestContext() { HttpContext = context });

            if (handler is IWebHandler)
            {
                IWebHandlerClone clone = handler as IWebHandlerClone;
                // When the handler is cloneable, the object returned by Clone is what gets wrapped
                // and typed, not the registered instance.
                if (null != clone)
                    handler = clone.Clone();

                // Cases are tried in order, so a handler implementing both IWebHandlerCall and
                // IWebHandlerProcessSession gets the call wrapper.
                switch (handler)
                {
                    case IWebHandlerCall hc:
                        wrapper = new Wrappers.CallHandlerWrapper(hc);
                        break;
                    case IWebHandlerProcessSession hps:
                        wrapper = new Wrappers.ProcessSessionHandlerWrapper(hps);
                        break;
                    case IWebHandlerProcess hp:
                        wrapper = new Wrappers.ProcessHandlerWrapper(hp);
                        break;
                    default:
                        wrapper = null;
                        break;
                }
            }

            if (null == wrapper)
            {
                // Reached for non-web handlers or for web handlers matching none of the cases
                // above; the async interface is checked before the plain one.
                switch (handler)
                {
                    case Communication.Interfaces.IHttpAsyncHandler ha:
                        wrapper = new Wrappers.ProcessAsyncHandlerWrapper(ha);
                        break;
                    case Communication.Interfaces.IHttpHandler hh:
                        wrapper = new Wrappers.DefaultHandlerWrapper(hh);
                        break;
                }
            }

            // A null handler returned by a route also ends here, since type patterns never match
            // null.
            if (null == wrapper)
                throw new ArgumentException("E2623-02: HTTP failed to create a wrapper for handler [" + handler + "].");

            wrapper.HandlerType = handler.GetType();
            return wrapper;
        }
    }
}
