/*
 * Runs SQL text and holds the result type it produces. ON, SHOW PLAN and PROCEDURE are optional
 * and may come in any order before the command text. The text is a bare identifier, a label or a
 * FILE path. A bare identifier also sets CommandType to MakeLong(4), the same value PROCEDURE
 * sets. A label or FILE path leaves CommandType null unless PROCEDURE was given.
 */
using System.Collections.Generic;

using Common;
using QUASADEX;
using QUASADEX.Attributes;
using QUASADEX.Commands.Database.Results;

namespace QUASADEX.Commands.Database
{
    [SyntaxSpecification(@"
        {
            ON DatabaseSpecifier . Database = $ .
        |
            SHOW PLAN . ShowPlan = 1 .
        |
            PROCEDURE . CommandType = MakeLong(4) .
        }
        (
            identifier . CommandText = MakeString($) CommandType = MakeLong(4) .
        |
            LabelSyntax . CommandText = $ .
        |
            FILE NamespacePathSpecifier . CommandText = $ .
        )
    ")]
    public class SqlCommand : DatabaseCommand, ICommandWithResult
    {
        public object Database;

        public object CommandText;

        public bool ShowPlan;

        public object CommandType;
    }

    /// <summary>
    /// Holds an optional plan report and the record sets, a list initialized empty.
    /// </summary>
    [HtmlConverter("SqlResultToHtmlConverter")]
    public class SqlResult
    {
        public ContentSpecifier PlanReport;

        public List<object> RecordSets = new List<object>();
    }
}
