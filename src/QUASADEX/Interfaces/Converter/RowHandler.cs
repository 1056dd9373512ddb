/*
 * Defines a void callback that receives two string arrays, fields and names.
 */
using System;

namespace QUASADEX.Interfaces.Converter
{
    public delegate void RowHandler(String[] fields, String[] names);
}
