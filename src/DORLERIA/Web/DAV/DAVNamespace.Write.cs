using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;

using Common;
using DORLERIA.Changes;
using DORLERIA.Interfaces;

namespace DORLERIA.Web.DAV
{
    public partial class DAVNamespace
    {
        /// <summary>
        /// Applies a change set to the DAV server: directories by MKCOL, files by PUT of their
        /// content, deletes by DELETE; attributes are not stored on a DAV server.
        /// </summary>
        public ChangeSet Write(ChangeSet cset, WriteOptions options = null)
        {
            WriteElements(cset, new string[0]);
            options?.OnElementsAdded?.Invoke();
            options?.OnTransferCompleted?.Invoke();
            return cset;
        }

        private void WriteElements(IChangeContainer container, IEnumerable<string> path)
        {
            foreach (var c in container.Elements)
            {
                var cpath = path.Concat(new[] { c.Name }).ToArray();
                switch (c.Kind)
                {
                    case Template.directory:
                    case Template.Reference:
                        MakeCollection(cpath.ToPath());
                        WriteElements(c, cpath);
                        break;

                    case Template.any:
                        WriteElements(c, cpath);
                        break;

                    case Template.file:
                        using (var content = (c.Content as IStreamContent)?.GetContent() ?? throw new NotSupportedException("E3423-06: DAV file " + c.Name.Quote() + " has no stream content."))
                        {
                            Client.Send("PUT", cpath.ToPath(), content);
                        }
                        break;

                    case Template.delete:
                        Client.Send("DELETE", cpath.ToPath());
                        break;

                    default:
                        Trace("W3423-07: DAV namespace has ignored " + c.Kind + "-element " + c.Name.Quote() + ".");
                        break;
                }
            }
        }

        /// <summary>
        /// A collection that exists already (405) is kept.
        /// </summary>
        private void MakeCollection(string path)
        {
            try
            {
                Client.Send("MKCOL", path);
            }
            catch (WebException x) when ((x.Response as HttpWebResponse)?.StatusCode == HttpStatusCode.MethodNotAllowed)
            {
            }
        }
    }
}
