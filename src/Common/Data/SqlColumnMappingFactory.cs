/*
 * Chooses the Mapping object that moves one result-set column into a record member. Direct
 * mappings cover members whose type equals the column's CLR type or is object. A fixed set of
 * conversions handles int, long and DateTime columns going to other member types. Anything else
 * falls back to conversions registered at runtime under a "column type -> member type" key. A
 * member path builds a chain of container mappings that ends in the column mapping.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Common.Data.Mappings;

namespace Common.Data;

public class SqlColumnMappingFactory
{
    static SqlColumnMappingFactory()
    {
        _directmappings = new () {
                /* MSSQL compatible */
                { typeof(string), typeof(StringMapping) },
                { typeof(int), typeof(Int32Mapping) },
                { typeof(long), typeof(Int64Mapping) },

                { typeof(DateTime), typeof(DateTimeMapping) },
                { typeof(byte[]), typeof(BinaryMapping) },

                { typeof(decimal), typeof(DecimalMapping) },
                { typeof(double), typeof(DoubleMapping) },

                { typeof(bool), typeof(BooleanMapping) },
                { typeof(Guid), typeof(GuidMapping) },
        };

        _transmappings = new ();
    }

    public static Mapping BuildColumnMapping(Type recordtype, string[] path, int index, Type fieldtype)
    {
        Mapping first = null, current = null;

        // Each pass consumes the first path element. Every element except the last descends into
        // its member's type and gets a ContainerMapping, and the last gets the column mapping. For
        // the path ["Address", "City"] the result is a ContainerMapping for Address holding the
        // column mapping for City.
        for (; 0 != path.Length; path = path.Skip(1).ToArray()) {
            string membername = path[0];
            var member = recordtype.GetDataMember(membername);
            Mapping mapping;

            if (1 < path.Length)
                recordtype = member.Type;

            if (path.Length > 1)
                mapping = new ContainerMapping(member, index);
            else
                mapping = BuildColumnMapping(fieldtype, member, index);

            if (null == current) {
                current = first = mapping;
                continue;
            }

            // Each new mapping is nested inside the previous one and the head of the chain is
            // returned. An empty path returns null.
            current.AddInnerMapping(mapping);
            current = mapping;
        }

        return first;
    }

    public static Mapping BuildColumnMapping(Type fieldtype, FieldOrPropertyMember member, int index)
    {
        Mapping result;
        Type membertype = member.Type;

        // A member of type object takes the mapping for the column type, so the column type must
        // be one of the direct types.
        if (membertype == fieldtype || membertype == typeof(object)) {
            if (_directmappings.TryGetValue(fieldtype, out var mappingtype))
                result = (Mapping)Activator.CreateInstance(mappingtype);
            else
                throw new NotSupportedException($"E3533-02: query applicator data-type [{fieldtype.FullName}] was not supported.");
        }
        else if (fieldtype == typeof(int) && membertype.IsEnum)
            result = new EnumMapping(membertype);
        else if (fieldtype == typeof(int) && membertype == typeof(string))
            result = new Int32ToStringMapping();
        else if (fieldtype == typeof(int) && membertype == typeof(bool))
            result = new Int32ToBooleanMapping();
        else if (fieldtype == typeof(long) && membertype == typeof(decimal))
            result = new Int64ToDecimalMapping();
        else if (fieldtype == typeof(DateTime) && membertype == typeof(string))
            result = new DateTimeToStringMapping();
        else
        {
            var transmapping = TryGetMapping(fieldtype, membertype);

            if (null != transmapping)
                result = transmapping; // type set up earlier
            else
                throw new NotSupportedException($"E3533-01: SQL column mapping member [{member.Name}] mapping [{fieldtype.FullName}] to [{membertype.FullName}] was not supported.");
        }

        // Member and Index are set here for every kind of mapping, including those from the
        // runtime registry.
        result.Member = member;
        result.Index = index;

        return result;
    }


    static Mapping TryGetMapping(Type fieldtype, Type membertype)
    {
        var transkey = MakeTransKey(fieldtype, membertype);
        Type mappingtype = null;
        Mapping retvalue = null;

        lock (_transmappings)
            if (_transmappings.TryGetValue(transkey, out mappingtype))
                retvalue = (Mapping)Activator.CreateInstance(mappingtype);

        return retvalue;
    }

    public static void RegisterMapping(Type dbtype, Type membertype, Type mappingtype)
    {
        var transkey = MakeTransKey(dbtype, membertype);

        // The first registration for a type pair wins; later ones for the same pair are ignored.
        lock (_transmappings)
            if (!_transmappings.ContainsKey(transkey))
                _transmappings.Add(transkey, mappingtype);
    }

    static string MakeTransKey(Type dbtype, Type membertype)
    {
        return dbtype.FullName + " -> " + membertype.FullName;
    }

    // mapping from sql columns to data members
    static readonly Dictionary<Type, Type> _directmappings;
    static readonly Dictionary<string, Type> _transmappings;
}
