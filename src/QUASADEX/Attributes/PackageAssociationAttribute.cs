using System;

namespace QUASADEX.Attributes
{
    /// <summary>
    /// Names the package that provides the tool or element.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class PackageAssociationAttribute : Attribute
    {
        public string PackageName { get; }

        public PackageAssociationAttribute(string packagename)
        {
            PackageName = packagename;
        }
    }
}
