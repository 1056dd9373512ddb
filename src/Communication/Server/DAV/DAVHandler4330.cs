using System;
using System.Threading.Tasks;
using System.Web;
using Communication.Interfaces;
using Communication.Server.DAV.Abstract;
using Communication.Server.DAV.Factory;
using IHttpAsyncHandler = Communication.Interfaces.IHttpAsyncHandler;

namespace Communication.Server.DAV
{
    /// <summary>
    /// HTTP handler of a DAV server (RFC 4918) on a file system binding: each request gets a DAV
    /// context and the action of its method, run off the connection's thread. A failed action
    /// ends the request with its error, a DAVException with its status.
    /// </summary>
    public class DAVHandler4330 : DAVObjectBase, IWebDAVHttpHandler, IHttpAsyncHandler
    {
        /// <summary>
        /// The file system: an IDAVFileSystemBinding or a factory of one.
        /// </summary>
        public object NamespaceBinding { get; set; }

        /// <summary>
        /// Chooses the action of a method; without one the DAV methods' own actions are used.
        /// </summary>
        public IDAVActionSelector Selector { get; set; }

        public bool IsReusable => true;

        public IAsyncResult BeginProcessRequest(HttpContextBase context, AsyncCallback cb, object extraData)
        {
            var completion = new TaskCompletionSource<int>(extraData);

            Task.Run(() => ProcessAsync(context)).ContinueWith(t =>
            {
                if (t.IsFaulted) completion.SetException(t.Exception.InnerExceptions);
                else if (t.IsCanceled) completion.SetCanceled();
                else completion.SetResult(t.Result);
                cb?.Invoke(completion.Task);
            });

            return completion.Task;
        }

        public void EndProcessRequest(IAsyncResult result) => ((Task<int>)result).GetAwaiter().GetResult();

        private async Task<int> ProcessAsync(HttpContextBase context)
        {
            var davc = new DAVContextFactory(context)
                .WithBinding(NamespaceBinding)
                .WithSelector(Selector)
                .CreateContext();

            if (davc.Action is IActionAsync action)
            {
                return await action.BeginExecute();
            }

            davc.Action.Execute();
            return 0;
        }
    }
}
