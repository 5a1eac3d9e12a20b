/*
 * Turns glob expressions into one anchored regular expression. Each plain string is translated on
 * its own, and the results are joined with "|". Combining Globbing instances merges their
 * originals and translations and ORs their options, which is how the | operator forms a union.
 * Original keeps a readable glob form of the inputs, and Pattern builds the Regex lazily and
 * caches it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace HelpServer
{
  public sealed class Globbing
  {
    private readonly string _globExpression;
    private readonly string _translated;
    private readonly RegexOptions _options;

    private Regex _pattern;

    // Build globber from list of plain strings
    public Globbing(params string[] ored)
      : this(RegexOptions.IgnoreCase | RegexOptions.ExplicitCapture | RegexOptions.CultureInvariant, ored) { }
    public Globbing(RegexOptions options, params string[] ored)
      : this(options, ored.Length, ored, ored.Select(Translate)) { }

    // Build globber from list of globbers
    public Globbing(params Globbing[] ored)
      : this(RegexOptions.None, ored) { }
    public Globbing(RegexOptions options, params Globbing[] ored)
      : this(ored.Aggregate(options, (combined, glob) => combined | glob._options), 
             ored.Length, 
             ored.Select(p => p.Original), 
             ored.Select(p => p.Translated)) { }

    // The constructor that all the others call
    private Globbing(RegexOptions options, int count, IEnumerable<string> originals, IEnumerable<string> translated)
    {
      // One input is kept as is. Several inputs, such as "*.txt" and "a,b", become "{*.txt,a\,b}".
      _globExpression = (count == 1) ? originals.First() : "{" + string.Join(",", originals.Select(Escape)) + "}";
      _translated = string.Join("|", translated);
      _options = options;
    }

    // Translate custom globbing expression to standard regular expression pattern
    // see http://www.ee.surrey.ac.uk/Software/AMber/Manual/tips6.html#HEADING71
    // see http://msdn.microsoft.com/en-us/library/system.io.directory.getfiles.aspx
    // see http://msdn.microsoft.com/en-us/library/vstudio/fsk45f4w.aspx
    // see http://msdn.microsoft.com/en-us/library/vstudio/az24scfc.aspx

    private static string Translate(string globExpression)
    {
      // Characters are read in one pass while brace and bracket depth are tracked. ixBracket holds
      // the index just after the last '[', so a '!' or '^' in that position can be told apart from
      // a literal.
      var pattern = new StringBuilder(globExpression.Length);

      int braceNesting = 0;
      int bracketNesting = 0;
      int ixBracket = -1;

      var chars = globExpression.ToCharArray();
      for (int i = 0; i < chars.Length; i++)
      {
        var ch = chars[i];
        switch (ch)
        {
          // escape or anchor
          case '\\':
            if (++i >= chars.Length)
            {
              pattern.Append('\\');
            }
            else 
            {
              var next = chars[i];
              switch (next)
              {
                // \Q and \E become an escaped backslash plus the letter. The result matches a
                // literal backslash followed by the letter, rather than handing \Q or \E to the
                // regex engine.
                case 'Q':
                case 'E':
                  pattern.Append('\\').Append('\\').Append(next);
                  break;
                // "\," gives a plain comma, so a comma inside braces can stay literal instead of
                // becoming an alternation bar.
                case ',':
                  pattern.Append(next);
                  break;
                default:
                  // Any other escape keeps its backslash for the regex, so "\*" matches a literal
                  // star.
                  pattern.Append('\\').Append(next);
                  break;
              }
            }
            break;

          // wild characters
          case '*':
            // Outside a set, "*" matches any run and "?" matches one character, so "*.txt" becomes
            // ".*\.txt". Inside brackets, both stay as literal set members.
            pattern.Append(bracketNesting == 0 ? ".*" : "*");
            break;

          case '?':
            pattern.Append(bracketNesting == 0 ? '.' : '?');
            break;

          // character set
          case '[':
            ++bracketNesting;
            ixBracket = i + 1;
            pattern.Append('[');
            break;

          case ']':
            --bracketNesting;
            pattern.Append(']');
            break;
            
            // protect special characters so regex doesn't interpret them
          case '$':
          case '%':
          case '(':
          case ')':
          case '+':
          case '.':
          case '@':
          case '^':
          case '|':
            // Outside a set these are escaped. Inside a set they stay literal, except a '^' right
            // after '[', which is escaped: "[^a]" therefore matches '^' or 'a', and negation needs
            // '!'.
            if (bracketNesting == 0 || (ixBracket == i && ch == '^'))
              pattern.Append('\\');
            pattern.Append(ch);
            break;

          // not character
          case '!':
            // "[!abc]" becomes "[^abc]"; a '!' anywhere else stays literal.
            pattern.Append(ixBracket == i ? '^' : '!');
            break;

          // alternation
          case '{':
            ++braceNesting;
            // Braces become groups, and top-level commas inside them become bars, so "*.{jpg,png}"
            // gives ".*\.(jpg|png)". With the default ExplicitCapture option, these groups do not
            // capture.
            pattern.Append('(');
            break;

          case '}':
            --braceNesting;
            pattern.Append(')');
            break;

          case ',':
            pattern.Append((braceNesting > 0 && bracketNesting == 0) ? '|' : ',');
            break;

          // everything else is a literal
          default:
            pattern.Append(ch);
            break;
        }
      }

      return pattern.ToString();
    }

    private static string Escape(string globExpression)
    {
      // Top-level commas get a backslash so that this input stays one item inside the "{a,b}" form
      // of Original. "a,b" becomes "a\,b", while "{a,b}" is left unchanged.
      if (globExpression.IndexOf(',') < 0) { return globExpression; }

      var pattern = new StringBuilder(globExpression.Length);

      int braceNesting = 0;
      int bracketNesting = 0;
      var chars = globExpression.ToCharArray();
      for (int i = 0; i < chars.Length; i++)
      {
        var ch = chars[i];
        switch (ch)
        {
          // escape or anchor
          case '\\':
            if (++i >= chars.Length)
            {
              pattern.Append('\\');
            }
            else
            {
              var next = chars[i];
              pattern.Append(ch).Append(next);
            }
            // The escape pair is already written, so continue skips the shared Append below, which
            // would otherwise copy the second character twice.
            continue;

          case '[':
            ++bracketNesting;
            break;

          case ']':
            --bracketNesting;
            break;

          case '{':
            ++braceNesting;
            break;

          case '}':
            --braceNesting;
            break;

          case ',':
            if (braceNesting == 0 && bracketNesting == 0)
              pattern.Append('\\');
            break;
        }
        pattern.Append(ch);
      }

      return pattern.ToString();
    }

    public string Original { get { return _globExpression; } }

    public string Translated { get { return _translated; } }

    public Regex Pattern
    {
      // The (?: ) wrapper keeps the ^ and $ anchors around every alternative, so the whole input
      // must match. Malformed patterns, such as an unclosed '[', throw here on first access, not
      // in the constructor.
      get { return _pattern ?? (_pattern = new Regex("^(?:" + this.Translated + ")$", _options)); }
    }

    public bool IsValid
    {
      get
      {
        // Any build exception counts as invalid; nothing is cached then, so the next access tries
        // again.
        try { return this.Pattern != null; }
        catch { return false; }
      }
    }

    /// <summary>
    /// Lets a Globbing be passed where a Regex is expected, building the pattern at that point.
    /// </summary>
    public static implicit operator Regex(Globbing @this) { return @this.Pattern; }

    // with the ability to construct a Globbing instance from other Globbing instances, we can use operators to merge patterns
    public static Globbing operator |(Globbing a, Globbing b) { return new Globbing(a, b); }

    /// <summary>
    /// Uses the default options: IgnoreCase, ExplicitCapture and CultureInvariant.
    /// </summary>
    public static Globbing Or(string[] ored) { return new Globbing(ored); }
  }
}
