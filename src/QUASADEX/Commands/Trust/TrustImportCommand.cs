/*
 * Import command taking a comma list of KeyTrustElement values, each appended to Elements through
 * AddElement, plus an optional ON clause. Affected is an object because ON accepts a translated
 * identifier or a number passed through MakeLong; it stays null without ON.
 */
using System.Collections.Generic;
using Common;
using QUASADEX.StereoTypes.Trust;

namespace QUASADEX.Commands.Trust
	{

	[ SyntaxSpecification (
		"\r\n" +
		"        Trust = KeyTrustElement . AddElement($) .\r\n" +
		"        ;\r\n" +
		" \r\n" +
		"        Trust { ',' Trust }\r\n" +
		"        [\r\n" +
		"            ON\r\n" +
		"            (\r\n" +
		"                identifier-with-suffix . Affected = Translate($) .\r\n" +
		"            |\r\n" +
		"                number . Affected = MakeLong($) .\r\n" +
		"            )\r\n" +
		"        ]\r\n" +
		"    ") ]
	public class TrustImportCommand : TrustCommand, ICommandBase
		{
		public object Affected;
		public List<object> Elements = new List<object> ();

		void AddElement (object e)
			{
			Elements.Add (e);
			}
		}

	}
