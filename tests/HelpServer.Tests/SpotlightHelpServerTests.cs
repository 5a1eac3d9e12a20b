/*
 * Runs real SpotlightHelpServer instances on fixed local ports over temporary folders and requests
 * topics with HttpClient. The tests cover unpacking an archive, adding .htm to topics without an
 * extension, redirecting missing pages online or answering 404, letting the caller's delegate
 * answer first, refusing a port that is taken, and serving the program's embedded help archive.
 * Each server gets its own port, so servers that are alive at the same time never share one.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Xunit;

namespace HelpServer.Tests
{
  public class SpotlightHelpServerTests
  {
    /// <summary>
    /// A random name under the temp folder keeps each test's help files apart.
    /// </summary>
    private static string NewFolder()
    {
      string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
      Directory.CreateDirectory(folder);
      return folder;
    }

    private static async Task<HttpResponseMessage> Get(SpotlightHelpServer server, string topic)
    {
      // Redirects are not followed, so a test sees the 302 and its Location header rather than a
      // request to the online site.
      using (var client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false }))
        return await client.GetAsync(new Uri(server.BaseAddress, topic));
    }

    [Fact]
    public async Task ServesATopicFromTheArchiveAlsoWhenUnpackedBefore()
    {
      string root = NewFolder();
      string archive = Path.Combine(NewFolder(), "help.zip");
      using (ZipArchive zip = ZipFile.Open(archive, ZipArchiveMode.Create))
      using (var writer = new StreamWriter(zip.CreateEntry("topics/intro.htm").Open()))
        writer.Write("<title>Intro</title>");

      // The first server unpacks the archive and is disposed at once; the second unpacks it again
      // over the existing files, which must be replaced without an error.
      new SpotlightHelpServer(SpotlightHelpType.SiteHelp, root, archive, SpotlightHelpOfflineMode.OfflineOnly, 40501, null).Dispose();
      using (var server = new SpotlightHelpServer(SpotlightHelpType.SiteHelp, root, archive, SpotlightHelpOfflineMode.OfflineOnly, 40502, null))
      {
        // The topic has no extension, so the server reads topics/intro.htm, and MimeMapping gives
        // text/html for it.
        HttpResponseMessage response = await Get(server, "topics/intro");
        Assert.Equal("text/html", response.Content.Headers.ContentType.MediaType);
        Assert.Equal("<title>Intro</title>", await response.Content.ReadAsStringAsync());
      }
    }

    [Fact]
    public async Task AMissingPageIsRetriedOnlineOrNotFound()
    {
      string root = NewFolder();
      using (var retrying = new SpotlightHelpServer(SpotlightHelpType.SiteHelp, root, null, SpotlightHelpOfflineMode.OfflineRetryOnlineOn404, 40503, null))
      using (var offline = new SpotlightHelpServer(SpotlightHelpType.SiteHelp, root, null, SpotlightHelpOfflineMode.OfflineOnly, 40504, null))
      {
        // In OfflineRetryOnlineOn404 the missing page becomes a redirect to the site's base
        // address plus the topic; OfflineOnly returns false, which SimpleHttpServer turns into
        // 404.
        HttpResponseMessage redirect = await Get(retrying, "missing");
        Assert.Equal(HttpStatusCode.Redirect, redirect.StatusCode);
        Assert.Equal(SpotlightHelpType.SiteHelp.ToBaseUriString() + "missing", redirect.Headers.Location.AbsoluteUri);
        Assert.Equal(HttpStatusCode.NotFound, (await Get(offline, "missing")).StatusCode);
      }
    }

    [Fact]
    public async Task TheCallersDelegateAnswersBeforeTheFiles()
    {
      string root = NewFolder();
      File.WriteAllText(Path.Combine(root, "intro.htm"), "from the file");
      File.WriteAllText(Path.Combine(root, "index.htm"), "home");
      // The delegate runs before the files: /intro is answered here although intro.htm exists, any
      // other path except /broken returns false and falls through to the files, and the exception
      // from /broken becomes a 500.
      ProcessDelegate process = async context =>
      {
        if (context.Request.Url.AbsolutePath == "/broken")
          throw new InvalidOperationException();
        if (context.Request.Url.AbsolutePath != "/intro")
          return false;
        byte[] answer = Encoding.UTF8.GetBytes("from the caller");
        await context.Response.OutputStream.WriteAsync(answer, 0, answer.Length);
        return true;
      };

      using (var server = new SpotlightHelpServer(SpotlightHelpType.SiteHelp, root, null, SpotlightHelpOfflineMode.OfflineOnly, 40505, process))
      {
        Assert.Equal("from the caller", await (await Get(server, "intro")).Content.ReadAsStringAsync());
        // An empty topic is served from index.htm.
        Assert.Equal("home", await (await Get(server, "")).Content.ReadAsStringAsync());
        Assert.Equal(HttpStatusCode.InternalServerError, (await Get(server, "broken")).StatusCode);
      }
    }

    [Fact]
    public void ASecondServerOnATakenPortThrows()
    {
      string root = NewFolder();
      // HttpListener.Start fails on a prefix that is already registered, so the constructor
      // throws.
      using (new SpotlightHelpServer(SpotlightHelpType.SiteHelp, root, null, SpotlightHelpOfflineMode.OfflineOnly, 40506, null))
        Assert.ThrowsAny<Exception>(() => new SpotlightHelpServer(SpotlightHelpType.SiteHelp, root, null, SpotlightHelpOfflineMode.OfflineOnly, 40506, null));
    }

    [Fact]
    public async Task TheProgramsArchiveServesTheWelcomePageAsAppDoes()
    {
      var program = typeof(SpotlightHelpServer).Assembly;
      Assert.NotNull(program.GetManifestResourceStream("InstallerHelpViewer.DllIncludes.NLog.dll"));

      string appFolder = NewFolder();
      string archive = Path.Combine(appFolder, "InstallerHelp.zip");
      // The constructor takes an archive path, so the embedded archive is first copied out to a
      // file.
      using (FileStream file = File.Create(archive))
        program.GetManifestResourceStream("InstallerHelpViewer.Resources.InstallerHelp.zip").CopyTo(file);

      using (var server = new SpotlightHelpServer(SpotlightHelpType.SiteHelp, appFolder, archive, SpotlightHelpOfflineMode.OfflineRetryOnlineOn404, 40507, null))
      {
        // With retrying online, a redirect would come back as 302, so OK shows that the page was
        // served from the unpacked archive.
        Assert.Contains("Welcome", await (await Get(server, "enterprise_welcome")).Content.ReadAsStringAsync());
        Assert.Equal(HttpStatusCode.OK, (await Get(server, "images/favicon.ico")).StatusCode);
      }
    }
  }
}
