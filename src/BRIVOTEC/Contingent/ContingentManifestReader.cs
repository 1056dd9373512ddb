using System.IO;

using Common;

/// <summary>
/// The ContingentManifestReader is responsible for loading the ContingentManifest from a disk
///  source such as a FileStream targeting the file.
/// </summary>
namespace BRIVOTEC.Contingent
{
    internal class ContingentManifestReader
    {
        /// <summary>
        /// Always parses into a new ContingentManifest4776; errors from Load reach the caller
        /// unchanged.
        /// </summary>
        public static IContingentManifest Load (Stream source)
        {
            var content = new ContingentManifest4776();
            
            content.Load(source);

            return content;
        }
        
    }
}
