/*
 * Declares conversions between arbitrary arguments and package forms: IPackageObject,
 * PackageReference, search IQualifier, result items and URIs. ConvertToPackageOrPackageReference
 * returns object, so callers must type-test the result. GetQualifierFromPackageName takes an
 * optional branch that defaults to null.
 */
using System;

using QUASADEX.Commands.Deployment;
using QUASADEX.Commands.Catalog;

using Common;

namespace QUASADEX.Interfaces.Converter
{
    [Common.ObjectFactoryAttribute]
    public interface IPackageConverter
    {
        IPackageObject ConvertToPackage(IExecutionContext ec, object argument);

        IQualifier ConvertToPackageSearchArgument(object argument);

        PackageResultItem ConvertToResultItem(object argument);

        PackageReference ConvertToPackageReference(IExecutionContext ec, object argument);

        string ConvertToURI(PackageReference packref);

        object ConvertToPackageOrPackageReference(IExecutionContext ec, object argument);

        IQualifier GetQualifierFromPackageName(string argument, string branch = null);

        PackageReference MakeSerializable(PackageReference reference);
    }
}
