using QUASADEX.Attributes;
using QUASADEX.Interfaces;
using Common;

namespace QUASADEX.Commands.Routing.Results
	{
	/// <summary>
	/// Represents the result of binding status command.
	/// </summary>
	[HtmlConverter("RouterStatusToHtmlConverter")]
	public class RouterPublishResult
		{
		/// <summary>
		/// Gets the URI of the anchor.
		/// </summary>
		public string URI;

		/// <summary>
		/// Gets the current state of the BindingContext.
		/// </summary>
		public ObjectState State;

		/// <summary>
		/// Gets the list of current bindings.
		/// </summary>
		public IRouterBinding[] Bindings;
		}
	}
