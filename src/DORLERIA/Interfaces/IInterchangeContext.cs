/*
 * Declares a lookup that resolves a service from a qualifier object and an interface type.
 */
namespace DORLERIA.Interfaces
{
    using System;

    public interface IInterchangeContext
    {
        Object GetService(Object qualifier, Type itf);
    }
}
