/*
 * Serializes an object graph into JSON-style text in a single StringBuilder. Encode always starts
 * with EncodeObject, so the top-level value is written as a braced member list even when it is a
 * string or a collection. EncodeObject writes each non-null data member as a quoted name and a
 * value. EncodeRecurse chooses a form for each value by its runtime type, calling back into
 * EncodeObject for nested objects and into itself for collection items.
 */
using System;
using System.Text;
using System.Web;
using System.Linq;
using System.Globalization;

using Common;

using QUASADEX.Converter;
using QUASADEX.Commands;
using QUASADEX.Commands.Workspace;
using QUASADEX.Language;

namespace QUASADEX.Converter
{
    public class JsonInitializerEncoder
    {
        public static string Encode(object argument)
        {
            StringBuilder writer = new StringBuilder();

            EncodeObject(writer, argument);

            return writer.ToString();
        }

        private static void EncodeRecurse(StringBuilder writer, object argument)
        {
            if (argument == null)
            {
                writer.Append("null");
            }

            else
            {
                // Strings are tested before IEnumerable because a string is itself enumerable and
                // would otherwise reach the collection branch.
                var arg_string = argument as string;

                if (arg_string != null)
                {
                    writer.Append(arg_string.CQuote());
                }

                else if (argument is int || argument is long)
                {
                    writer.Append(argument.ToString());
                }

                else if (argument is bool)
                {
                    writer.Append((bool)argument ? "true" : "false");
                }

                else if (argument is double)
                {
                    // The "R" round-trip format with invariant culture always uses a dot as the
                    // decimal separator and keeps enough digits to read back the same double.
                    writer.Append(((double)argument).ToString("R", CultureInfo.InvariantCulture));
                }

                else if (argument is decimal)
                {
                    writer.Append(((decimal)argument).ToString(CultureInfo.InvariantCulture));
                }

                else if (argument is Enum)
                {
                    // Enums are written as their underlying number: a member with value 2 becomes
                    // 2, not its name.
                    writer.Append(((Enum)argument).ToString("D"));
                }

                else if (argument is DateTime)
                {
                    writer.Append(((DateTime)argument).ToString("o", CultureInfo.InvariantCulture).CQuote());
                }

                else if (argument is System.Collections.IEnumerable)
                {
                    writer.Append("[");
                    bool first = true;
                    foreach (var item in (System.Collections.IEnumerable)argument)
                    {
                        // A comma goes before every item except the first. Null items keep their
                        // place, so the items 1, null, 2 give [1,null,2].
                        if (first) first = false;
                        else writer.Append(",");
                        EncodeRecurse(writer, item);
                    }
                    writer.Append("]");
                }

                else if (argument != null)
                {
                    EncodeObject(writer, argument);
                }

                else
                {
                    throw new ArgumentException("E2374-10: JSON initializer encoder could not [" + argument + "].");
                }
            }
        }

        private static void EncodeObject(StringBuilder writer, object argument)
        {
            writer.Append("{");
            
            bool first = true;

            if (argument != null)
            {
                var arg_type = argument.GetType();

                var data_members = arg_type.GetDataMembers();

                foreach (var data_member in data_members)
                {
                    // Members declared on System.Object itself are skipped.
                    if (data_member.Info.DeclaringType != typeof(object))
                    {
                        var value = data_member.GetValue(argument);

                        // Null members are left out entirely, unlike null items inside
                        // collections, which are written as null.
                        if (value != null)
                        {
                            if (first) first = false;
                            else writer.Append(",");

                            writer.Append(data_member.Name.CQuote());
                            writer.Append(":");

                            EncodeRecurse(writer, value);
                        }
                    }
                }
            }

            writer.Append("}");
        }
    }
}
