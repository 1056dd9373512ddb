using System;
using System.Linq;
using System.Reflection;

using Common;

using QUASADEX.Commands.Database;

namespace QUASADEX.Database
{
    /// <summary>
    /// Builds the descriptor a listing sends ahead of its records.
    /// </summary>
    public static class RecordSetDescriptorFactory
    {
        /// <summary>
        /// One column per public field and readable property of the record type, in declaration
        /// order; a member without a ColumnDescriptorAttribute shows with the defaults.
        /// </summary>
        public static RecordSetDescriptor GetDescriptor(Type type)
        {
            return new RecordSetDescriptor
            {
                RecordType = type.Name,
                Columns = type.GetDataMembersInDeclaredOrder().Select(ConvertColumn).ToList()
            };
        }

        private static ColumnDescriptor ConvertColumn(FieldOrPropertyMember member)
        {
            var column = new ColumnDescriptor { Name = member.Name };
            var attribute = member.Info.GetCustomAttribute<ColumnDescriptorAttribute>();

            if (attribute != null)
            {
                column.CellTemplate = attribute.CellTemplate;
                column.Visible = attribute.IsVisibleByDefault;
                column.TextAlign = attribute.TextAlign;
                column.Label = attribute.Label;
                column.Width = attribute.Width;
                column.Link = attribute.Link;
                column.Identity = attribute.Identity;
            }
            return column;
        }
    }
}
