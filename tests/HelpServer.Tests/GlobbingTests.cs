/*
 * Checks that several glob patterns become one regular expression that matches any whole name they
 * describe, that Original lists them comma-joined in braces, and that an unclosed class makes a
 * pattern invalid.
 */
using System.Text.RegularExpressions;
using Xunit;

namespace HelpServer.Tests
{
  public class GlobbingTests
  {
    [Fact]
    public void TranslatesPatternsIntoOneAnchoredAlternative()
    {
      var globbing = new Globbing("*.{cs,xaml}", "file?.[!0-9]", @"a\,b");
      Regex pattern = globbing;

      Assert.Matches(pattern, "Main.XAML");
      Assert.DoesNotMatch(pattern, "Main.csx");
      Assert.Matches(pattern, "file1.x");
      Assert.DoesNotMatch(pattern, "file1.5");
      Assert.Matches(pattern, "a,b");
      Assert.Equal(@"{*.{cs,xaml},file?.[!0-9],a\,b}", globbing.Original);

      // INTRO.htm still matches after | even though the first pattern was built with
      // RegexOptions.None.
      var either = new Globbing(RegexOptions.None, "intro.htm") | new Globbing("*.ico");
      Assert.Matches(either.Pattern, "INTRO.htm");
      Assert.False(new Globbing("[a-").IsValid);
    }
  }
}
