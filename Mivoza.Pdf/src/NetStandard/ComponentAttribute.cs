/*
 * Prepares a password string by running it through a fixed sequence of table-driven steps. It
 * rejects unassigned code points, deletes the characters in one table and turns those in another
 * into spaces. It then normalizes the text through DeviceSettings.DeployProject and rejects
 * prohibited characters and mixed or badly placed right-to-left text. The character tables on
 * ConfigConverter are either plain char arrays or arrays whose entries are one char or a two-char
 * inclusive range, and the private helpers scan a StringBuilder against both shapes. The prepared
 * text is returned as a new string, or an ArgumentException is thrown.
 */
using System;
using System.Text;

namespace Mivoza.Pdf.NetStandard
{
  internal class ComponentAttribute
  {
    public ComponentAttribute()
    {
    }

    /// <summary>
    /// Returns the prepared form or throws. The prohibited and direction checks run on the
    /// normalized text, so a character that normalization produces is also caught.
    /// </summary>
    internal static string FindDialog(string password)
    {
      // A null password surfaces as NullReferenceException rather than ArgumentNullException, so
      // callers catching only argument errors will not catch it.
      if (password == null)
      {
        throw new NullReferenceException();
      }
      StringBuilder prepared = new StringBuilder(password);
      // The unassigned check runs on the raw input, before any deletion or mapping can change it.
      if (ContainsAny(prepared, ConfigConverter.categoryInstance))
      {
        throw new ArgumentException("Password contains unassigned codepoints.");
      }
      RemoveAll(prepared, ConfigConverter.fontEnabled);
      // Characters in optionsLength are replaced in place with an ordinary space, so length and
      // positions are kept.
      for (int i = 0; i < prepared.Length; i++)
      {
        if ((Array.IndexOf(ConfigConverter.optionsLength, prepared[i])) != -1)
        {
          prepared[i] = ' ';
        }
      }

      // Normalization can merge or split characters and so change the length, which is why a fresh
      // builder wraps its result.
      prepared = new StringBuilder(DeviceSettings.DeployProject(prepared.ToString()));
      if (ContainsAny(prepared, ConfigConverter.optionsLength) || ContainsAny(prepared, ConfigConverter.outputDisposed) || ContainsAny(prepared, ConfigConverter.syncObjectToken) || ContainsAny(prepared, ConfigConverter.childId) || ContainsAny(prepared, ConfigConverter.variable) || ContainsAny(prepared, ConfigConverter.parentQuery) || ContainsAny(prepared, ConfigConverter.cancelCache) || ContainsAny(prepared, ConfigConverter.variableDisposed) || ContainsAny(prepared, ConfigConverter.nodeToken))
      {
        throw new ArgumentException("Password contains prohibited characters.");
      }
      // Text may hold characters from the right-to-left table or from the left-to-right table but
      // not both; if it holds right-to-left ones, its first and last characters must be
      // right-to-left too. An empty result matches neither table, so it never reaches the indexing
      // below.
      bool hasRightToLeft = ContainsAny(prepared, ConfigConverter.addressSet);
      bool hasLeftToRight = ContainsAny(prepared, ConfigConverter.addressDisposed);
      if (hasRightToLeft && hasLeftToRight)
      {
        throw new ArgumentException("Password contains an invalid combination or LTR and RTL characters.");
      }
      else if (hasRightToLeft)
      {
        if ((!IsInRanges(prepared[0], ConfigConverter.addressSet)) || (!IsInRanges(prepared[prepared.Length - 1], ConfigConverter.addressSet)))
        {
          throw new ArgumentException("Password contains an invalid combination or LTR and RTL characters.");
        }
      }
      return prepared.ToString();
    }

    /// <summary>
    /// Compares every table char with every text char and returns on the first match, so the worst
    /// case costs table length times text length.
    /// </summary>
    private static bool ContainsAny(StringBuilder text, char[] chars)
    {
      for (int i = 0; i < chars.Length; i++)
      {
        char ch = chars[i];
        for (int j = 0; j < text.Length; j++)
        {
          if (ch == text[j])
          {
            return true;
          }
        }
      }
      return false;
    }

    /// <summary>
    /// Each entry is either one char matched exactly or two chars forming an inclusive range
    /// first..last; entries of any other length are skipped. Example: entry {'a','f'} matches 'c'.
    /// </summary>
    private static bool ContainsAny(StringBuilder text, char[][] ranges)
    {
      for (int i = 0; i < ranges.Length; i++)
      {
        char[] range = ranges[i];
        if (1 == range.Length)
        {
          char single = range[0];
          for (int j = 0; j < text.Length; j++)
          {
            if (single == text[j])
            {
              return true;
            }
          }
        }
        else if (2 == range.Length)
        {
          char first = range[0];
          char last = range[1];
          for (int j = 0; j < text.Length; j++)
          {
            if (first <= text[j] && last >= text[j])
            {
              return true;
            }
          }
        }
      }
      return false;
    }

    /// <summary>
    /// Uses the same entry rules as the range overload of ContainsAny, applied to a single
    /// character.
    /// </summary>
    private static bool IsInRanges(char ch, char[][] ranges)
    {
      for (int i = 0; i < ranges.Length; i++)
      {
        char[] range = ranges[i];
        if (1 == range.Length)
        {
          if (ch == range[0])
          {
            return true;
          }
        }
        else if (2 == range.Length)
        {
          char last = range[1];
          char first = range[0];
          if (first <= ch && last >= ch)
          {
            return true;
          }
        }
      }
      return false;
    }

    /// <summary>
    /// The index only advances when nothing was removed, so both chars of a run such as "xx" are
    /// deleted.
    /// </summary>
    private static void RemoveAll(StringBuilder text, char[] chars)
    {
      for (int i = 0; i < chars.Length; i++)
      {
        char ch = chars[i];
        for (int j = 0; j < text.Length; )
        {
          if (ch == text[j])
          {
            text.Remove(j, 1);
          }
          else
          {
            j++;
          }
        }
      }
    }

    /// <summary>
    /// Deletes every char matching any entry, using the one-char and two-char range rules of
    /// ContainsAny.
    /// </summary>
    private static void RemoveAll(StringBuilder text, char[][] ranges)
    {
      for (int i = 0; i < ranges.Length; i++)
      {
        char[] range = ranges[i];
        if (1 == range.Length)
        {
          char single = range[0];
          for (int j = 0; j < text.Length; )
          {
            if (single == text[j])
            {
              text.Remove(j, 1);
            }
            else
            {
              j++;
            }
          }
        }
        else if (2 == range.Length)
        {
          char first = range[0];
          char last = range[1];
          for (int j = 0; j < text.Length; )
          {
            if (first <= text[j] && last >= text[j])
            {
              text.Remove(j, 1);
            }
            else
            {
              j++;
            }
          }
        }
      }
    }

    /// <summary>
    /// replacements is parallel to chars: replacements[i] substitutes for chars[i], and a null
    /// entry deletes the character without inserting anything.
    /// </summary>
    private static void ReplaceAll(StringBuilder text, char[] chars, string[] replacements)
    {
      for (int i = 0; i < chars.Length; i++)
      {
        char ch = chars[i];
        for (int j = 0; j < text.Length; )
        {
          if (ch == text[j])
          {
            text.Remove(j, 1);
            if (replacements[i] != null)
            {
              text.Insert(j, replacements[i]);
              j += replacements[i].Length - 1;
            }
          }
          else
          {
            j++;
          }
        }
      }
    }
  }
}
