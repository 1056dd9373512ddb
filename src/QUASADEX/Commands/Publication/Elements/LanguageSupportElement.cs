using QUASADEX.Attributes;
using QUASADEX.Language.Syntax;
using QUASADEX.Serialization;
using Common;

namespace QUASADEX.Commands.Publication.Elements
	{
	/// <summary>
	/// No serialization attributes are shown on this class.
	/// </summary>
	public class LanguageSupportElement : PublicationElement
		{
		#region Public Fields

		/// <summary>
		/// Accesses the target language identifier.
		/// </summary>
		public string Language;

		#endregion Public Fields
		}
	}
