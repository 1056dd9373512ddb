/*
 * Describes one record field by its name and CLR data type.
 */
using System;

namespace QUASADEX.Interfaces.Factory
{
    public interface IDatabaseRecordFieldDescriptor
    {
        String Name { get; }
        Type DataType { get; }
    }
}
