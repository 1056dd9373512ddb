using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;

namespace Common
{
    /// <summary>
    /// Prints an object with its public fields and properties for trace output, one member a
    /// line and nested objects indented. Simple values, types marked
    /// <see cref="ObjectDebugCompactAttribute"/>, tasks (whose Result would wait), repeated references and anything deeper than
    /// <see cref="MaximumDepth"/> print by their ToString().
    /// </summary>
    public static class ObjectDebugFormatter
    {
        private const int MaximumDepth = 6;
        private const string Indent = "    ";

        public static string ToDebugString(object argument)
        {
            var builder = new StringBuilder();
            if (IsSimple(argument) || argument is byte[] || IsCompact(argument.GetType()))
                AppendValue(builder, argument, true, 0, null);
            else
                AppendMembers(builder, argument, 0, new HashSet<object>(ReferenceComparer.Instance));
            return builder.ToString().TrimEnd('\n');
        }

        private static bool IsSimple(object value)
            => value is null || value is string || value is Type || value.GetType().IsPrimitive || value.GetType().IsEnum
               || value is decimal || value is DateTime || value is DateTimeOffset || value is TimeSpan || value is Guid
               || value is Uri || value is Delegate || value is System.Threading.Tasks.Task;

        private static bool IsCompact(Type type)
            => type.IsDefined(typeof(ObjectDebugCompactAttribute), true);

        private static void AppendValue(StringBuilder builder, object value, bool compact, int depth, HashSet<object> seen)
        {
            if (value is string text)
                builder.Append(null == seen ? text : '"' + text + '"').Append('\n');
            else if (value is byte[] bytes)
                builder.Append(HexEncoding.GetString(bytes)).Append('\n');
            else if (IsSimple(value) || compact || IsCompact(value.GetType()) || MaximumDepth <= depth || !seen.Add(value))
                builder.Append(value?.ToString() ?? "null").Append('\n');
            else
            {
                builder.Append('[').Append(value.GetType().Name).Append("]\n");
                AppendMembers(builder, value, depth + 1, seen);
            }
        }

        private static void AppendMembers(StringBuilder builder, object value, int depth, HashSet<object> seen)
        {
            var indent = string.Concat(Enumerable.Repeat(Indent, depth));
            seen.Add(value);
            if (value is IDictionary dictionary)
            {
                foreach (DictionaryEntry entry in dictionary)
                {
                    builder.Append(indent).Append(entry.Key).Append(": ");
                    AppendValue(builder, entry.Value, false, depth, seen);
                }
                return;
            }
            if (value is IEnumerable sequence)
            {
                foreach (var item in sequence)
                {
                    builder.Append(indent).Append("- ");
                    AppendValue(builder, item, false, depth, seen);
                }
                return;
            }
            foreach (var member in value.GetType().GetMembers(BindingFlags.Public | BindingFlags.Instance))
            {
                object membervalue;
                if (member is FieldInfo field)
                    membervalue = Read(() => field.GetValue(value));
                else if (member is PropertyInfo property && property.CanRead && 0 == property.GetIndexParameters().Length)
                    membervalue = Read(() => property.GetValue(value));
                else
                    continue;
                builder.Append(indent).Append(member.Name).Append(": ");
                AppendValue(builder, membervalue, member.IsDefined(typeof(ObjectDebugCompactAttribute), true), depth, seen);
            }
        }

        private static object Read(Func<object> getter)
        {
            try
            {
                return getter();
            }
            catch (Exception ex)
            {
                return "<" + (ex.InnerException ?? ex).Message + ">";
            }
        }

        private class ReferenceComparer : IEqualityComparer<object>
        {
            public static readonly ReferenceComparer Instance = new ReferenceComparer();
            public new bool Equals(object x, object y) => ReferenceEquals(x, y);
            public int GetHashCode(object obj) => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(obj);
        }
    }
}
