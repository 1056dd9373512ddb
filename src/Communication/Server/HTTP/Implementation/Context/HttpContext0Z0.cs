using System.Net.Sockets;
using System.Web;
using Communication.Server.HTTP.Abstract;

namespace Communication.Server.HTTP.Implementation.Context
{
  /// <summary>
  /// The server's connection context: one per accepted client, serving its requests one after
  /// the other until the connection closes.
  /// </summary>
  public class HttpContext0Z0 : HttpContext090Others
  {
    #region Constructor

    public HttpContext0Z0(HttpServer server, HttpServerClientInfo info, TcpClient client)
    {
      S = server;
      Info = info;
      Client = client;
      Info.ReportContext(this, HttpServerClientEvent.Created);
    }

    #endregion


    #region Properties

    internal override HttpServer S { get; }

    public override HttpServerClientInfo Info { get; }

    public override TcpClient Client { get; }

    public override HttpResponseBase Response => R;

    #endregion


    #region Control

    public override void Start() => QueueEvent(new StartEvent());

    public override void Close() => QueueEvent(new CloseEvent("close"));

    internal override void TriggerExecute() => QueueEvent(new ExecuteRunEvent());

    #endregion
  }
}
