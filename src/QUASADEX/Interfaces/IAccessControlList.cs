/*
 * Access control list handle whose readers and writers are passed as params string arrays, so
 * callers may list names inline or pass an array.
 */
using QUASADEX.Attributes;
using QUASADEX.Commands;
using QUASADEX.Exceptions;
using Common;

namespace QUASADEX.Interfaces
{

public interface IAccessControlList : IHandleObject,
                                      IObjectWithAccessControl
{
    void SetReaders(params string[] readers);
    void SetWriters(params string[] writers);
}
}
