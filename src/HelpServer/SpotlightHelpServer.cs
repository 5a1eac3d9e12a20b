using System;
using System.IO;
using System.IO.Compression;
using System.Threading.Tasks;
using System.Web;

namespace HelpServer
{
  /// <summary>
  /// Serves the help pages under a root folder on http://localhost:PORT/, after unpacking an
  /// archive into it when one is given. A topic without an extension names an .htm page, and "/"
  /// is index.htm. A page missing offline is redirected to the online help site in
  /// OfflineRetryOnlineOn404; in Online every request is.
  /// </summary>
  public sealed class SpotlightHelpServer : IDisposable
  {
    private readonly string _rootPath;
    private readonly SpotlightHelpOfflineMode _offlineMode;
    private readonly ProcessDelegate _process;
    private readonly SimpleHttpServer _server;

    public SpotlightHelpServer(SpotlightHelpType helpType, string rootPath, string archivePath, SpotlightHelpOfflineMode offlineMode, int port, ProcessDelegate process)
    {
      HelpType = helpType;
      _rootPath = rootPath;
      _offlineMode = offlineMode;
      _process = process;

      if (!string.IsNullOrEmpty(archivePath))
      {
        using (ZipArchive archive = ZipFile.OpenRead(archivePath))
        {
          foreach (ZipArchiveEntry entry in archive.Entries)
          {
            string destination = Path.Combine(rootPath, entry.FullName);
            Directory.CreateDirectory(Path.GetDirectoryName(destination));
            // A folder's entry has an empty name; files already there are replaced.
            if (entry.Name.Length > 0)
              entry.ExtractToFile(destination, true);
          }
        }
      }

      _server = new SimpleHttpServer(port, Process);
    }

    public SpotlightHelpType HelpType { get; }

    public Uri BaseAddress { get { return _server.BaseAddress; } }

    private async Task<bool> Process(SimpleHttpServer.ServerRequestContext context)
    {
      if (_process != null && await _process(context))
        return true;

      string topic = context.Request.Url.AbsolutePath.Substring(1);
      if (_offlineMode != SpotlightHelpOfflineMode.Online)
      {
        string file = Uri.UnescapeDataString(topic.Length == 0 ? "index" : topic);
        if (!Path.HasExtension(file))
          file += ".htm";

        string path = Path.Combine(_rootPath, file);
        if (File.Exists(path))
        {
          context.Response.ContentType = MimeMapping.GetMimeMapping(path);
          using (var stream = File.OpenRead(path))
            await stream.CopyToAsync(context.Response.OutputStream);
          return true;
        }

        if (_offlineMode == SpotlightHelpOfflineMode.OfflineOnly)
          return false;
      }

      context.Response.Redirect(HelpType.ToBaseUriString() + topic);
      return true;
    }

    public void Dispose()
    {
      _server.Dispose();
    }
  }
}
