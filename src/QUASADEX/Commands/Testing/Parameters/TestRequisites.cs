/*
 * Parses a comma-separated list of requisite labels into two lists: ENABLE or a bare label appends
 * to EnableRequisites, and DISABLE appends to DisableRequisites. For example, ENABLE a, DISABLE b,
 * c gives Enable [a, c] and Disable [b]. Nothing stops a label appearing twice or in both lists.
 */
using System.Runtime.CompilerServices;
using System.Collections.Generic;
using Common;
using Cf = QUASADEX;
using QUASADEX.Attributes;

namespace QUASADEX.Commands.Testing.Parameters
	{
	[ SyntaxSpecification (
		"\r\n" +
		"        Element = \r\n" +
		"        (\r\n" +
		"            ENABLE LabelSyntax . AddEnable($) .\r\n" +
		"        |\r\n" +
		"            DISABLE LabelSyntax . AddDisable($) .\r\n" +
		"        |\r\n" +
		"            LabelSyntax . AddEnable($) .\r\n" +
		"        )\r\n" +
		"        ;\r\n" +
		"\r\n" +
		"        Element { ',' Element }\r\n" +
		"    ") ]

	public class TestRequisites
		{
		void AddEnable (object argument)
			{
			EnableRequisites.Add (argument);
			}

		void AddDisable (object argument)
			{
			DisableRequisites.Add (argument);
			}

		public List<object> EnableRequisites = new List <object> ();
		public List<object> DisableRequisites = new List <object> ();
		}

	}
