/*
 * Creates a collection at the request path only after three checks. The path must not be empty,
 * the target must not exist yet, and its parent must be an existing collection. Errors are
 * recorded for a trace summary and rethrown.
 */
using System;
using System.Linq;
using System.Web;
using System.IO;
using Common;
using Communication.Interfaces;

namespace Communication.Server.DAV.Actions
{
    internal class DAV_MKCOL : DAVAction
    {
        public DAV_MKCOL(DAVContext davc)
            : base(davc) { }

        public override void Execute()
        {
            Exception error = null;

            try
            {
                var path = this.Path;

                // An empty path names nothing to create, so the request gets 403.
                if (path.Length < 1)
                    throw new DAVException(403);

                IDAVObject obj = this.GetObjectInfo();

                // An existing target, whether a file or a collection, gets 405.
                if (obj.IsExisting)
                    throw new DAVException(405);

                // determine whether the parent is there

                var ppath = path.Take(path.Length - 1).ToArray();
                // For the path a/b/c the parent looked up is a/b. A parent that is missing or not
                // a collection gives 409, so intermediate collections are never created
                // implicitly.
                IDAVObject pobj = this.FileSystem.GetSingle(ppath);

                if (!pobj.IsExisting || !pobj.IsCollection)
                    throw new DAVException(409);

                this.FileSystem.CreateCollection(obj);
            }
            catch (Exception error2)
            {
                error = error2;
                
                throw error2.PreserveStackTrace();
            }
            finally
            {
                TraceSummary("MKCOL", error);
            }
        }
    }
}
