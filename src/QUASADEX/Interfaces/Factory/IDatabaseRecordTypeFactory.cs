/*
 * Declares creating a record System.Type either from a System.Data.IDataReader or from a sequence
 * of IDatabaseRecordFieldDescriptor values.
 */
using System;
using System.Collections.Generic;
using System.Data;

using Common;

namespace QUASADEX.Interfaces.Factory
{
    [Common.ObjectFactoryAttribute]
    public interface IDatabaseRecordTypeFactory
    {
        Type CreateRecordType(IDataReader reader);

        Type CreateRecordType(IEnumerable<IDatabaseRecordFieldDescriptor> fields);
    }
}
