/*
 * Extension methods that find embedded manifest resources by joining the assembly's namespace, a
 * type segment, a name and an extension with dots, then read them as text or copy them to a
 * stream, a file, a per-version temp folder or an application-data folder. Temp copies go under a
 * folder named from the namespace and product version, with one subfolder per resource type. A
 * newer build therefore gets fresh copies, while a file already copied by the same build can be
 * reused. CreateResourceLauncher and FindExistingProcess both rely on that same temp path: one
 * starts the copied file, the other finds a running process whose main module is that file.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;

namespace HelpServer
{
  public static class AssemblyEx
  {
    public static string ResourceName(this Assembly assembly, ResourceID id)
    {
      return ResourceName(assembly, id.Name, id.Extension, id.Type);
    }

    public static string ResourceName(this Assembly assembly, string name, string extension, string type = ResourceID.DefaultType)
    {
      // Example: namespace "HelpServer", type "Resources", name "logo", extension "png" gives
      // "HelpServer.Resources.logo.png". A null or empty type drops that segment, giving
      // "HelpServer.logo.png".
      return string.IsNullOrEmpty(type)
        ? string.Join(".", assembly.Namespace(), name, extension)
        : string.Join(".", assembly.Namespace(), type, name, extension);
    }

    public static string RetrieveTextResource(this Assembly assembly, string name, string extension, Encoding encoding = null, string type = ResourceID.DefaultType)
    {
      string resource = assembly.ResourceName(name, extension, type);

      // When no resource has the composed name, GetManifestResourceStream returns null and the
      // StreamReader constructor throws. UTF-8 is only the fallback, since StreamReader still
      // honours a byte order mark.
      using (var reader = new StreamReader(assembly.GetManifestResourceStream(resource), encoding ?? Encoding.UTF8))
      {
        return reader.ReadToEnd();
      }
    }

    public static IEnumerable<string> CopyResourcesToTempOfType(this Assembly assembly, string type = ResourceID.DefaultType)
    {
      // The name group takes everything after ".Resources." to the end, so
      // "HelpServer.Resources.help.zip" yields "help.zip", which CreateFromPath splits into "help"
      // and "zip". Regex.Escape makes any dot in the type match literally.
      var pattern = new Regex(string.Format(@"\.{0}\.(?<name>.+)$", Regex.Escape(type)));
      // The query is deferred, so nothing is copied until the caller enumerates it, and each
      // enumeration runs the copies again. With the default useExisting, files already in the temp
      // folder are kept.
      return from resource in assembly.GetManifestResourceNames().Select(resource => new { resource, match = pattern.Match(resource) })
             where resource.match.Success
             let name = resource.match.Groups["name"].Value
             select assembly.CopyResourceToTemp(ResourceID.CreateFromPath(name, type));
    }

    public static void CopyResourceToStream(this Assembly assembly, ResourceID id, Stream destination)
    {
      string resource = assembly.ResourceName(id);
      // A missing resource gives a null source, and CopyTo then throws before anything is written.
      using (var source = assembly.GetManifestResourceStream(resource))
        source.CopyTo(destination);
    }

    public static string CopyResourceToTemp(this Assembly assembly, ResourceID sourceID, bool useExisting = true, ResourceID targetID = null)
    {
      // The path comes from targetID when one is given, so a resource can be stored under another
      // name. With useExisting, an existing file is returned without being compared to the
      // resource.
      string destination = assembly.VersionedTempFile(targetID ?? sourceID);
      if (!useExisting || !File.Exists(destination))
        assembly.CopyResourceToFile(sourceID, destination);

      return destination;
    }

    internal static void CopyResourceToFile(this Assembly assembly, ResourceID id, string path)
    {
      // A failed copy is deleted, so no later call takes a partial file for a good one.
      using (var stream = new FileStream(path, FileMode.Create))
        try
        {
          assembly.CopyResourceToStream(id, stream);
        }
        catch
        {
          // The handle must be closed before File.Delete can remove the file; the using block's
          // later dispose then does nothing, and the original exception is rethrown.
          stream.Dispose();
          File.Delete(path);
          throw;
        }
    }
    /// <summary>
    /// The trailing separator lets callers append a file name directly.
    /// </summary>
    public static string GetAppfolder(this Assembly assembly)
    {
      var folder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
      folder += "\\LorleFen\\SpotlightHelpViewer\\";

      return folder;
    }
    public static string CopyResourceToAppfolder(this Assembly assembly, ResourceID sourceID, string fileName, bool useExisting = true, ResourceID targetID = null)
    {
      var folder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
      folder += "\\LorleFen\\SpotlightHelpViewer\\";

      if (!Directory.Exists(folder))
      {
        Directory.CreateDirectory(folder);
      }

      // FileMode.Create below replaces any file already at this path.
      string destination = folder + fileName;

      using (var stream = new FileStream(destination, FileMode.Create))

        assembly.CopyResourceToStream(sourceID, stream);

      return destination;
    }

    public static ProcessStartInfo CreateResourceLauncher(this Assembly assembly, ResourceID id, string args = null, bool useExisting = true)
    {
      // The executable is copied to the versioned temp folder, or reused if it is already there,
      // before the start info points at it.
      return new ProcessStartInfo(assembly.CopyResourceToTemp(id, useExisting), args);
    }

    /// <summary>
    /// Process names carry no extension, so for an executable ID the name test compares against
    /// id.Name. The method returns null when no live process has both a matching name and a
    /// matching main-module path.
    /// </summary>
    public static Process FindExistingProcess(this Assembly assembly, ResourceID id)
    {
      // The name test runs first, so MainModule is read only for processes whose name matches.
      // A process this one cannot inspect is skipped.
      return (from process in Process.GetProcesses()
              where
                string.Equals(process.ProcessName, id.Name, StringComparison.InvariantCultureIgnoreCase) &&
                string.Equals(MainModuleFileName(process), assembly.VersionedTempFile(id), StringComparison.InvariantCultureIgnoreCase) &&
                !process.HasExited
              select process).FirstOrDefault();
    }

    private static string MainModuleFileName(Process process)
    {
      // MainModule throws for a process of another user, elevation or bitness, and for one that has exited.
      try { return process.MainModule.FileName; }
      catch (Win32Exception) { return null; }
      catch (InvalidOperationException) { return null; }
    }

    public static string VersionedTempFolder(this Assembly assembly)
    {
      return Path.Combine(Path.GetTempPath(), assembly.Namespace() + "_" + assembly.ProductVersion());
    }
    public static string VersionedTempFile(this Assembly assembly, ResourceID id)
    {
      // A null Type places the file directly in the versioned folder. CreateDirectory does nothing
      // when the folder exists, so repeated calls are harmless.
      string folder = Path.Combine(assembly.VersionedTempFolder(), id.Type ?? "");
      Directory.CreateDirectory(folder);
      return Path.Combine(folder, id.Name + "." + id.Extension);
    }

    public static string Namespace(this Assembly @this)
    {
      var app = Application.Current;

      // Only for the entry assembly, and only while a WPF Application is running, is the
      // Application subclass's namespace used; any other case uses the simple assembly name.
      return app != null && Assembly.GetEntryAssembly() == @this
        ? app.GetType().Namespace
        : @this.GetName().Name;
    }

    public static Version ProductVersion(this Assembly @this)
    {
      return Version.Parse(FileVersionInfo.GetVersionInfo(@this.Location).ProductVersion);
    }

    public static string Title(this Assembly @this)
    {
      // Get all Title attributes on this assembly
      object[] attributes = @this.GetCustomAttributes(typeof(AssemblyTitleAttribute), false);
      // If there is at least one Title attribute
      if (attributes.Length > 0)
      {
        // Select the first one
        AssemblyTitleAttribute titleAttribute = (AssemblyTitleAttribute)attributes[0];

        // If it is not an empty string, return it
        if (titleAttribute.Title.Length > 0)
          return titleAttribute.Title;
      }

      // If there was no Title attribute, or if the Title attribute was 
      // the empty string, return the assembly name
      return @this.GetName().Name;
    }
  }
}
