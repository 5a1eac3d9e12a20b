/*
 * Identifies an embedded resource by name, extension and type, the type being the segment between
 * the namespace and the name. Two IDs are equal when their file names match ignoring case and
 * their types match exactly.
 */
using System;
using System.IO;

namespace HelpServer
{
  public class ResourceID
  {
    public const string DefaultType = "Resources";
    public const string DllIncludes = "DllIncludes";
    public const string ExeIncludes = "ExeIncludes";

    public readonly string Name;
    public readonly string Extension;
    public readonly string Type;

    public ResourceID(string name, string ext, string type = DefaultType)
    {
      Name = name;
      Extension = ext;
      Type = type;
    }

    public string FileName { get { return Name + '.' + Extension; } }

    public override bool Equals(object obj)
    {
      var that = obj as ResourceID;
      if (that == null) { return false; }
      if (this == that) { return true; }

      return string.Equals(this.FileName, that.FileName, StringComparison.InvariantCultureIgnoreCase) && this.Type == that.Type;
    }

    public override int GetHashCode()
    {
      // The file name is hashed with the same case-insensitive comparer Equals uses, so equal IDs
      // get equal hashes.
      return (StringComparer.InvariantCultureIgnoreCase.GetHashCode(FileName) * 31) + Type.GetHashCode();
    }

    public override string ToString() { return string.Format("{0} ({1})", FileName, Type); }
    public static ResourceID CreateFromPath(string path, string type = DefaultType)
    {
      // GetExtension includes the leading dot, which Substring removes: "docs/help.zip" gives
      // "help" and "zip". A path with no extension yields an empty string, and Substring(1) then
      // throws.
      return new ResourceID(Path.GetFileNameWithoutExtension(path), Path.GetExtension(path).Substring(1), type);
    }
  }
}
