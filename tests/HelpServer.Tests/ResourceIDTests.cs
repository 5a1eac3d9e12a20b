/*
 * Checks that a ResourceID from a path drops the folder, equals one with differently cased name
 * and extension, hash included, and differs given "resources" as a third argument.
 */
using Xunit;

namespace HelpServer.Tests
{
  public class ResourceIDTests
  {
    [Fact]
    public void CreatesFromAPathAndIgnoresCaseInTheFileNameOnly()
    {
      var id = ResourceID.CreateFromPath("help/InstallerHelp.zip");
      var sameFile = new ResourceID("installerhelp", "ZIP");

      Assert.Equal("InstallerHelp.zip (Resources)", id.ToString());
      Assert.Equal(id, sameFile);
      Assert.Equal(id.GetHashCode(), sameFile.GetHashCode());
      Assert.NotEqual(id, new ResourceID("InstallerHelp", "zip", "resources"));
    }
  }
}
