/*
 * Stereotype subtype implementing IPublicationStereoType, with no members.
 */
using QUASADEX;
using QUASADEX.Interfaces;
using QUASADEX.Commands.Storage;

namespace QUASADEX.Commands.Testing
	{
	public class TestingPublication : StereoType, IPublicationStereoType
		{
		}

	}
