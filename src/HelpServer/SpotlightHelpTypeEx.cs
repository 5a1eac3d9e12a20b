using System;

namespace HelpServer
{
  /// <summary>
  /// The online help site's base address of each help type. Each ends with "/", so a topic can be
  /// appended directly.
  /// </summary>
  public static class SpotlightHelpTypeEx
  {
    public static string ToBaseUriString(this SpotlightHelpType helpType)
    {
      switch (helpType)
      {
        case SpotlightHelpType.BalloonHelp:
          return "https://helpsite.example/balloonhelp/";
        case SpotlightHelpType.WWW:
          return "https://helpsite.example/";
        case SpotlightHelpType.PDF:
          return "https://helpsite.example/pdf/";
        default:
          return "https://helpsite.example/sitehelp/";
      }
    }

    public static Uri ToBaseUri(this SpotlightHelpType helpType)
    {
      return new Uri(ToBaseUriString(helpType));
    }
  }
}
