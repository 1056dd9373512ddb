/*
 * Reports a backup's catalog, its disposition and the files it wrote.
 */
using System.Collections.Generic;
using QUASADEX;
using QUASADEX.Attributes;

namespace QUASADEX.Commands.Database.Results
{
    [HtmlConverter("DatabaseToHtmlConverter")]
    public class DatabaseBackupResult
    {
        public string CatalogName;

        public ObjectState Disposition;

        public List<string> FileNames;


        /// <summary>
        /// Creates FileNames on first use and appends the path, so the list stays null until a file
        /// is added. It returns this for chaining.
        /// </summary>
        public DatabaseBackupResult WithFileName(string filepath)
        {
            this.FileNames = this.FileNames ?? new List<string>();

            this.FileNames.Add(filepath);

            return this;
        }
    }
}
