using QUASADEX;
using Common;
using Communication.Interfaces;
using Communication.Server.DIGID.Diagnostics;
using System;
using System.Web;

namespace Communication.Server.DIGID
{
    /// <summary>
    /// Provides a <see cref="IWebHandler"/> implementation for the DIGID block.
    /// </summary>
    /// <seealso cref="Communication.Interfaces.IWebHandler" />
    internal class DigitalIdentityHandler : IWebHandlerProcessSession
    {
        private readonly IExecutionTarget _target;
        private readonly Security.Interfaces.Passwords.IPasswordService _manager;

        public String Prefix { get; set; }

		public DigitalIdentityHandler(IExecutionTarget target, PasswordService manager)
		{
			_target = target;
			_manager = manager;
		}

		/// <summary>
		/// Gets a <see cref="Boolean" /> value indicating whether we should be dumping
		/// information about I/O for diagnostics. 
		/// </summary>
		/// <value><c>true</c> if [show io]; otherwise, <c>false</c>.</value>
		public Boolean ShowIO => ClassTrace.IsTraceEnabled(typeof(DigitalIdentityJsonTraceFlag));

		/// <summary>
		/// Calls to this method are removed at compile time unless VERBOSE is defined.
		/// </summary>
		[System.Diagnostics.Conditional("VERBOSE")]
		private void Trace(String format, params Object[] args)
			=> Log.Debug("[DigitalIdentityHandler] " + format, args);

		/// <summary>
		/// A fresh function object handles each request, so no request state survives between
		/// calls.
		/// </summary>
		public void Process(HttpContextBase context, IWebBrowserSession session, String path)
		{
			new DigitalIdentityFunction(context, session).Process(path);
		}
	}
}
