using System;
using System.Net;
using System.Threading.Tasks;
using NLog;

namespace HelpServer
{
  /// <summary>
  /// A small HTTP server on http://localhost:PORT/ that hands each request to a ProcessDelegate. A
  /// request the delegate does not handle gets 404, one that throws gets 500.
  /// </summary>
  public sealed class SimpleHttpServer : IDisposable
  {
    private static readonly Logger Log = LogManager.GetCurrentClassLogger();

    private readonly HttpListener _listener = new HttpListener();
    private readonly ProcessDelegate _process;

    /// <summary>
    /// Throws when the port is taken.
    /// </summary>
    public SimpleHttpServer(int port, ProcessDelegate process)
    {
      _process = process;
      BaseAddress = new Uri(string.Format("http://localhost:{0}/", port));
      _listener.Prefixes.Add(BaseAddress.ToString());
      _listener.Start();
      Task.Run(() => Listen());
    }

    public Uri BaseAddress { get; }

    private async Task Listen()
    {
      while (_listener.IsListening)
      {
        HttpListenerContext context;
        try
        {
          context = await _listener.GetContextAsync();
        }
        catch (Exception)
        {
          // Disposing stops the listener, which ends the wait.
          return;
        }
        _ = Handle(new ServerRequestContext(context));
      }
    }

    private async Task Handle(ServerRequestContext context)
    {
      try
      {
        if (!await _process(context))
          context.Response.StatusCode = (int)HttpStatusCode.NotFound;
      }
      catch (Exception ex)
      {
        Log.Error(ex, "Request {0} failed", context.Request.Url);
        context.Response.StatusCode = (int)HttpStatusCode.InternalServerError;
      }
      finally
      {
        context.Response.Close();
      }
    }

    public void Dispose()
    {
      _listener.Close();
    }

    /// <summary>
    /// One request and its response.
    /// </summary>
    public sealed class ServerRequestContext
    {
      internal ServerRequestContext(HttpListenerContext context)
      {
        Request = context.Request;
        Response = context.Response;
      }

      public HttpListenerRequest Request { get; }

      public HttpListenerResponse Response { get; }
    }
  }
}
