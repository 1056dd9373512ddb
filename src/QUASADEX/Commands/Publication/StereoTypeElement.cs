/*
 * Records a publication's stereotype status, parsed from an IPublicationStereoType and serialized
 * under tag 1. The class also counts as a package element.
 */
using QUASADEX.Attributes;
using QUASADEX.Language.Syntax;
using QUASADEX.Serialization;
using Common;

namespace QUASADEX.Commands.Publication
	{
	/// <summary>
	/// Specifies the publication status.
	/// </summary>
	[SyntaxSpecification(@"
        IPublicationStereoType . Status = $ .
    ")]
	[SerializationSyntax(SyntaxIdentifier.StereoTypeElement)]
	[HtmlConverter( "PublicationRecordToHtmlConverter" ) ]
	public class StereoTypeElement : PublicationElement, IPackageElement
		{
		#region Public Fields

		[SerializationSyntax(1)]
		public object Status;

		#endregion Public Fields

		#region Public Constructors

		public StereoTypeElement()
			{
			}

		public StereoTypeElement(object argument)
			{
			// The explicit cast accepts only values castable to StereoType. Any other object
			// throws when the element is constructed.
			Status = (StereoType)argument;
			}

		#endregion Public Constructors

		#region Public Methods

		public override string ToString() => GetType().Name + "(" + Status?.ToString() + ")";

		#endregion Public Methods
		}
	}
