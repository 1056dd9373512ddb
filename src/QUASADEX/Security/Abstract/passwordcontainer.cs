using System;
using System.Collections.Generic;
using System.Linq;
using Common;
using QUASADEX.Commands.Security.Passwords;
using QUASADEX.Diagnostics;
using QUASADEX.Handles;
using QUASADEX.Interfaces;
using QUASADEX.Interfaces.Security;
using QUASADEX.StereoTypes;

namespace QUASADEX.Security.Abstract
{
	/// <summary>
	/// base class for the password containers.
	/// </summary>
	internal abstract class PasswordContainer : ManagerObject, IPasswordContainer, ISupportAssetQuery
	{
		#region public fields

		/// <summary>
		/// the resource identifier.
		/// </summary>
		public string URI { get; protected set; }

		#endregion

		#region constructors

		/// <summary>
		/// constructs the passsword container.
		/// </summary>
		/// <param name="et">the current target.</param>
		public PasswordContainer(IExecutionTarget et) : base(et)
		{
		}

		#endregion

		#region protected properties

		/// <summary>
		/// a value that indicates that verbose trace is enabled.
		/// </summary>
		protected bool Verbose
		{
			// Read on every access, so a change to the verbose trace flag takes effect on the next
			// trace call without rebuilding the container.
			get { return ClassTrace.IsTraceEnabled(typeof(PasswordContainerVerboseTraceFlag)); }
		}

		/// <summary>
		/// a value that indicates that the report trace is enabled.
		/// </summary>
		protected bool ShowReport
		{
			get { return ClassTrace.IsTraceEnabled(typeof(PasswordContainerReportTraceFlag)); }
		}

		#endregion

		#region protected methods

		/// <summary>
		/// traces the given message.
		/// </summary>
		/// <param name="message">the message.</param>
		protected void Trace(string message)
		{
			if (Verbose)
			{
				// The container itself is formatted into a 30 character left aligned column so
				// that messages from several containers line up in the log.
				Log.CreateDebug().WithHeader("[{0,-30}] {1}", this, message).Submit();
			}
		}

		#endregion

		#region public methods
		/// <summary>
		/// executes the given password search argument
		/// and returns a value that indicates whether the
		/// argument was matched.
		/// </summary>
		/// <param name="argument">the argument.</param>
		/// <param name="requestor">the requestor.</param>
		/// <returns>a value that indicates whether a matching password value was found.</returns>
		public bool Match(object argument, object requestor)
		{
			bool qualifies = false;
			// Arguments of any other type are not an error; they simply do not match, and Match
			// returns false.
			var node = argument as PasswordSearchArgument;
			if (node != null)
			{
				// Any stops after the first result, so an OnSearch that yields lazily is only
				// enumerated until one match exists.
				qualifies = Search(node).Any();
				if (qualifies)
				{
					// A match is reported only when found; a miss or a non password argument
					// produces no report event.
					Report("password-match");
				}
			}
			return qualifies;
		}

		/// <summary>
		/// returns the stereo type of this object.
		/// </summary>
		/// <returns>the stereo type.</returns>
		public override StereoType GetKind()
		{
			return new PasswordContainerStereoType();
		}

		/// <summary>
		/// performs the given passord seach argument.
		/// </summary>
		/// <param name="argument">the search argument.</param>
		/// <returns>the result.</returns>
		public IEnumerable<PasswordSearchResult> Search(PasswordSearchArgument argument)
		{
			return OnSearch(argument);
		}

		#endregion

		#region protected methods

		/// <summary>
		/// reports the given event when the report trace is enabled.
		/// </summary>
		/// <param name="eventcode">the event code.</param>
		/// <param name="error">the optional error.</param>
		protected void Report(string eventcode, Exception error = null)
		{
			if (ShowReport)
			{
				// An event with an error is logged at error severity and one without at report
				// severity; both are emitted only while the report trace flag is enabled.
				Log.CreateDebug()
					.WithSeverity(error == null ? LogSeverity.Report : LogSeverity.Error)
					.WithHeader("M3453-17: password container " + URI.Quote() + " event " + eventcode.Quote() + " reported.")
					.WithExceptionData(error)
					.WithStackTrace()
					.Submit();
			}
		}
		#endregion

		#region abstract methods

		/// <summary>
		/// performs the given password search argument.
		/// </summary>
		/// <param name="argument">the argument.</param>
		/// <returns>the results.</returns>
		protected abstract IEnumerable<PasswordSearchResult> OnSearch(PasswordSearchArgument argument);
		#endregion
	}
}
