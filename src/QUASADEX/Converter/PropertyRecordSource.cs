/*
 * Turns the data members of one or more objects into name/value records for display. The
 * constructor takes the first object and WithArgument appends more, fluently. GetRecords flattens
 * the members of every object into KeyValuePairSyntax records, skipping members marked with
 * HtmlHiddenCellAttribute and members whose value is null. Records are sorted by key unless
 * WithDefaultOrdering was called.
 */
using QUASADEX.Attributes;
using QUASADEX.Interfaces;
using QUASADEX.Language.Syntax;
using Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace QUASADEX.Converter
{
    public class PropertyRecordSource
        : IRecordSource
    {
        public PropertyRecordSource(object argument)
        {
            argument = argument ?? throw new ArgumentNullException("argument");

            _arguments = new List<object>();
            _arguments.Add(argument);
        }

        public PropertyRecordSource WithArgument(object argument)
        {
            // The argument must be non-null, because GetRecords calls GetType on each entry.
            _arguments.Add(argument);
            return this;
        }

        public PropertyRecordSource WithDefaultOrdering()
        {
            _usedefaultordering = true;
            return this;
        }

        List<object> _arguments;
        bool _usedefaultordering;

        public Type GetRecordType()
        {
            return typeof(KeyValuePairSyntax);
        }

        public IEnumerable<object> GetRecords()
        {
            // Records are built fresh on each call, so later changes to the objects show up in the
            // next call.
            var o = new List<KeyValuePairSyntax>();

            foreach (var argument in _arguments)
            {
                var type = argument.GetType();
                foreach (var member in type.GetDataMembers())
                {
                    if (member.Info.GetCustomAttribute<HtmlHiddenCellAttribute>() != null)
                        continue;

                    var value = member.GetValue(argument);
                    if (value == null)
                        continue;

                    o.Add(new KeyValuePairSyntax(member.Name, value));
                }
            }

            if (!_usedefaultordering)
                o = o.OrderBy(e => e.Key).ToList();

            return o;
        }
    }
}
