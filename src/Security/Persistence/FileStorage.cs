/*
 * Storage that opens a file catalog in an existing local directory. The location arrives as an
 * absolute file URI and is checked, converted to a full local path and handed to the catalog
 * together with the label.
 */
using System;
using System.IO;
using Common;
using Security.Interfaces;
using Security.Catalogs;

namespace Security.Persistence
{
    public class FileStorage : Storage
    {
        public override ICatalog OpenCatalog(object datasource)
        {
            ICatalog c;

            if (datasource is CatalogOpenParameters p)
            {
                c = new LocalFileCatalog(ValidateLocation(p.Path), p.Label);
            }
            else
            {
                c = base.OpenCatalog(datasource);
            }

            return c;
        }

        private string ValidateLocation(string location)
        {
            if (!Uri.TryCreate(location, UriKind.Absolute, out Uri storeuri))
            {
                throw new ArgumentException($"E2142-28: security file storage failed to parse location URI.");
            }

            if (storeuri.Scheme != Uri.UriSchemeFile)
            {
                throw new ArgumentException($"E2142-29: unsupported URI scheme {storeuri.Scheme.Quote()}.");
            }

            location = storeuri.LocalPath;
            
            if (string.IsNullOrEmpty(location))
            {
                throw new ArgumentException($"E2142-27: location parameter is not set.");
            }

            // The directory must already exist; it is not created here.
            if (!Directory.Exists(location))
            {
                throw new ArgumentException($"E2142-26: location {location.Quote()} refers to a non-existing directory.");
            }

            return Path.GetFullPath(location);
        }
    }
}
