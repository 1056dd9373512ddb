using QUASADEX;
using QUASADEX.Commands.Console;
using QUASADEX.ContentTypes;
using QUASADEX.ContentTypes.Text;
using QUASADEX.Extensions;
using Common;
using Communication.Interfaces;
using Communication.Server.DIGID.Commands;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;

namespace Communication.Server.DIGID
{
	/// <summary>
	/// Provides an encapsulation of the dispatch logic used by the default http handler.
	/// </summary>
	internal class DigitalIdentityFunction
    {
        private readonly Lazy<IExecutionTarget> _target;

		protected HttpRequestBase Q => Context.Request;
		protected HttpResponseBase R => Context.Response;

        protected HttpContextBase Context { get; }
        protected IWebBrowserSession Session { get; }
		protected IExecutionTarget Target => _target.Value;

        public DigitalIdentityFunction(HttpContextBase context, IWebBrowserSession session)
        {
            Context = context ?? throw new ArgumentNullException();
            Session = session ?? throw new ArgumentNullException();
            // The target is resolved from the session on first use only, so requests that serve
            // only the page never look it up.
            _target = new Lazy<IExecutionTarget>(() => Session.GetService<IExecutionTarget>());
        }

        public void Process(String path)
        {
            DispatchAction(path);
        }

		/// <summary>
		/// Dispatch function performing the handling of a path,
		/// including allowing for the serving of a system console
		/// user-interface content.
		/// </summary>
		private void DispatchAction(String pathsegments)
		{
			// An empty path serves the page, a single segment serves a resource chosen by its
			// extension, and anything deeper throws FileNotFoundException.
			var plist = Common.PathBuilder.Parse(pathsegments);

			if (plist.Count == 0)
			{
				ServeUserInterfaceHtml();
                return;
            }
			if(plist.Count==1)
			{
				var sname = plist.First();
				var ctype = Target.GetContentTypeByExtension(sname);

				// Only resource content types are served from here; any other recognised extension
				// is still rejected.
				if (ctype is ResourceContentType)
				{
					ServeResource(sname, ctype);
                    return;
				}
                throw new System.IO.FileNotFoundException("E2250-01: DIGID resource " + pathsegments.Quote() + " was not supported.");
            }
            throw new System.IO.FileNotFoundException("E2111-17: DIGID path " + pathsegments.Quote() + " was not supported.");
		}

        /// <summary>
        /// Serves user interface HTML.
        /// </summary>
        private void ServeUserInterfaceHtml()
        {
            R.ContentType = new HtmlContentType().GetMimeType();

            // Assemble the output by using the console page facility
            //
            ConsolePageDescriptor pg = new ConsolePageDescriptor() {
				ControlType = "Communication.Server.DIGID.UI.AuthenticationPageControl",
                ComponentNames = new[] { "digid.ui" }
            };

            // All scripts are referenced under this distribution point, which is also published in
            // the meta data.
            var spath = "/script";
            var formatter = ObjectFactory.GetService<IHttpResponseFormatter>();

            formatter.Title = "BRALERA Authentication";
            formatter.AddMeta("cs2js:distribution-point", spath);
            formatter.AddMeta("cs2js:integration-level", "automatic");
            formatter.AddMeta("cs2js:decorator", "DefaultDecorationManager");
            formatter.AddMeta("quasadex:relative:docid", typeof(DigitalIdentityFunction).FullName);
            formatter.NoDefaultLinks = true;

            // Ensure cs2js library is included
            //
            formatter.AddScript(spath + "/cs2js.loader.js");

            // Add each script file on the task list to the output.
            //
            foreach (var script in pg.ComponentNames)
                formatter.AddScript(spath + "/" + script + ".js");

            // Format the a standard page with the specified data as the body
            //
            formatter.ResultToHttpResponse(R.OutputStream, null, pg);
        }

        private void ServeResource(String filename, ContentType ctype)
        {
            R.ContentType = ctype.GetMimeType();
            // The resource is looked up in this assembly by its bare file name.
            using (var resource = this.GetType().Assembly.GetResourceStream(filename))
            {
                resource.CopyTo(R.OutputStream);
            }
        }
    }
}
