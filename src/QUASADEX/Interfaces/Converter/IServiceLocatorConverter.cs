/*
 * Declares operations over ServiceLocator values: converting an argument into one, making one
 * serializable, and filtering a sequence by System.Type. It also extracts endpoints, locators, a
 * URL or a ServiceSpecifier from arguments. ExtractURL takes a locator sequence and a TypeSelector
 * and returns a single string.
 */
using System;
using System.Collections.Generic;

using Common;
using Security;
using Security.Protection;

using QUASADEX.Commands;
using QUASADEX.Commands.Namespace;
using QUASADEX.Commands.Storage;

using DORLERIA;

namespace QUASADEX.Interfaces.Converter
{
    [Common.ObjectFactoryAttribute]
    public interface IServiceLocatorConverter
    {
        ServiceLocator MakeSerializableLocator(IExecutionContext ec, ServiceLocator locator);

        IEnumerable<ServiceLocator> SelectService(IEnumerable<ServiceLocator> c, Type servicetype);

        IEnumerable<NetworkEndPointDescriptor> ExtractEndPoints(object argument, ServiceSpecifier servicespec);

        IEnumerable<ServiceLocator> ExtractServiceLocators(object argument);
        
        ServiceSpecifier DeriveServiceSpecifierFromIntent(object argument);
        string ExtractURL(IEnumerable<ServiceLocator> locators, TypeSelector serviceselector);

        ServiceLocator ConvertToServiceLocator(IExecutionContext ec, object argument);

        NetworkEndPointDescriptor ConvertToEndPoint(IExecutionContext ec, object argument);
    }
}
