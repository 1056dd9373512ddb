using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using DORLERIA.Extensions;
using DORLERIA.Namespaces;
using QUASADEX.Extensions;
using Common;
using QUASADEX.Interfaces;
using QUASADEX.Commands.Content;

namespace QUASADEX.Catalog.Import.Implementation
{
    /// <summary>
    /// Import agent input reception implementation.
    /// </summary>
    internal abstract class CatalogImportAgent020Input : CatalogImportAgent011Progress
    {
        /// <summary>
        /// Discards excluded entries and forward valid files to the import operation.
        /// </summary>
        /// <param name="e">Namespace node received.</param>
        protected override void ProcessImportNode(InputNodeEvent e)
        {
            // The first node received moves the agent from Initial to Scanning, so the check below
            // also accepts that first node.
            if (this.State is Initial)
            {
                this.SetState(new Scanning());
            }
            if (this.State is Scanning)
            {
                // Files become input file events and directories are expanded one level per event,
                // so a deep tree is walked through the event queue rather than by recursion.
                INamespaceNode sizeinspection = e.Node;
                if (sizeinspection.IsFile())
                {
                    string filename = sizeinspection.GetName();
                    if (this.Filter.IsMatch(filename))
                    {
                        this.QueueEvent(new InputFileEvent(e));
                    }
                    else
                    {
                        // A file that fails the filter is only warned about and produces no
                        // further event.
                        Warning($"W2130-05: file {e.Path.Quote()} does not match filter, ignored.");
                    }
                }
                else if (sizeinspection.IsDirectory())
                {
                    // An excluded directory is skipped together with its whole subtree, since its
                    // children are never queued.
                    if (this.IsExcludedDirectoryName(sizeinspection) == false)
                    {
                        foreach (INamespaceNode child in sizeinspection.GetChildren(false))
                        {
                            // Depth grows by one per level below the node that produced this
                            // event.
                            this.QueueEvent(new InputNodeEvent(child, e.Depth + 1));
                        }
                    }
                    else
                    {
                        Warning($"W2402-06: directory {e.Path.Quote()} excluded from import.");
                    }
                }
                else
                {
                    // Nodes that are neither file nor directory are reported rather than dropped
                    // silently.
                    this.ReportUnhandledEvent(e);
                }
            }
            else
            {
                // Nodes arriving after scanning has ended are reported as unhandled.
                this.ReportUnhandledEvent(e);
            }
        }

        /// <summary>
        /// Discovers a type and handler for content import.
        /// </summary>
        /// <param name="e">Input file event.</param>
        protected override void ProcessInputFile(InputFileEvent e)
        {
            try
            {
                INamespaceNode sizeinspection = e.Node;
                string filename = sizeinspection.GetName();
                ContentType importtype = this.Target.GetContentTypeByExtension(filename);
                // The content-type query returns candidate handler types; the first suitable one
                // is chosen below.
                this.Target.ExecuteExtract(new ContentTypeQueryCommand(importtype), out object[] handlerlist);
                if (this.TryGetImportHandler(handlerlist, out ICatalogImportFileHandler handler) == false)
                {
                    Warning($"W2170-21: catalog import did not find a handler for content-type [{importtype}]; file {e.Path.Quote()} ignored.");
                    this.QueueEvent(new InputIgnoredEvent(e));
                }
                else
                {
                    this.QueueEvent(new ImportContentEvent(e, importtype, handler));
                }
            }
            catch (Exception exi)
            {
                // Any failure during type or handler lookup is only warned about, so this file
                // produces no ignored or import event.
                Warning($"E2222-01: catalog file {e.Node.Path.ToSeparatorList("/").Quote()} import [{this}] failed:\n{exi.ToSummaryString()}");
            }
        }

        /// <summary>
        /// Returns the first import handler type, if any, instantiated for the current context.
        /// </summary>
        /// <param name="handlerlist">Candidate handler types.</param>
        /// <param name="handler">Instantiated handler, or null.</param>
        /// <returns>True when a handler was instantiated.</returns>
        public override bool TryGetImportHandler(IEnumerable<object> handlerlist, out ICatalogImportFileHandler handler)
        {
            handler = null;
            // Entries that are not Type objects, or not assignable to ICatalogImportFileHandler,
            // are skipped; order in the list decides which handler wins.
            Type handlertype = handlerlist.OfType<Type>().Where(t => typeof(ICatalogImportFileHandler).IsAssignableFrom(t)).FirstOrDefault();
            if (null != handlertype)
            {
                // The handler type must have a constructor taking the import context; the cast
                // yields null when the instance does not implement the interface.
                handler = Activator.CreateInstance(handlertype, this.ImportContext) as ICatalogImportFileHandler;
            }
            return handler != null;
        }

        /// <summary>
        /// Returns whether a directory is excluded from import, i.e. its name starts with a dot.
        /// </summary>
        /// <param name="node">Directory node.</param>
        /// <returns>True when the directory is excluded.</returns>
        private bool IsExcludedDirectoryName(INamespaceNode node)
        {
            bool isexclude = false;
            string dirname =
                node.Path.LastOrDefault();
            // A node with an empty path has no name and is never excluded.
            if (dirname != null)
            {
                isexclude = dirname.StartsWith(".");
            }

            return isexclude;
        }
   }
}
