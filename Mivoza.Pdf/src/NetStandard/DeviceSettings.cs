/*
 * Normalizes a string in three passes. First each char is decomposed, Hangul syllables by
 * arithmetic and other chars through a sorted lookup into a table of replacement strings.
 * Combining marks are then reordered by combining class, and finally each char is composed with
 * the preceding starter through lookup tables. Combining classes and composition indexes come from
 * two-level tables keyed by a char's high byte and then its low byte. Each UTF-16 char is handled
 * on its own, and the result is a new string.
 */
using System.Text;

namespace Mivoza.Pdf.NetStandard
{
  internal class DeviceSettings
  {
    public DeviceSettings()
    {
    }

    /// <summary>
    /// NCount is the number of syllables per leading consonant: 21 vowels times 28 trailing slots =
    /// 588, so SCount = 19 leading consonants times 588 = 11172 syllables starting at SBase.
    /// </summary>
    private static readonly int NCount = 12 * 7 * 7;
    private static readonly int SCount = 19 * NCount;
    private const int SBase = 0xAC00;
    private const int LBase = 0x1100;
    private const int VBase = 0x1161;
    /// <summary>
    /// TBase sits one below the first trailing consonant, so a trailing index of 0 means the
    /// syllable has no trailing consonant.
    /// </summary>
    private const int TBase = 0x11A7;
    private const int LCount = 19;
    private const int VCount = 21;
    private const int TCount = 28;

    internal static string DeployProject(string input)
    {
      StringBuilder result = new StringBuilder();
      int lastClass, starterIndex;
      for (int i = 0; i < input.Length; i++)
      {
        char ch = input[i];
        // Chars from SBase to 0xD7AF go to DecomposeHangul, which returns those past the last
        // syllable (SBase + SCount = 0xD7A4) unchanged.
        if (ch >= SBase && ch <= 0xD7AF)
        {
          result.Append(DecomposeHangul(ch));
        }
        else
        {
          int index = FindDecomposition(ch);
          if (index == -1)
          {
            result.Append(ch);
          }
          else
          {
            // The table entry is appended without being decomposed again, so entries must already
            // be fully decomposed.
            result.Append(ToolboxDesigner.categoryInstance[index]);
          }
        }
      }

      // Composition below relies on the marks after each starter already being in class order.
      ReorderCombiningMarks(result);

      // starterIndex points at the latest char of class 0, which each later char tries to combine
      // with; lastClass is the class of the char just before i.
      lastClass = 0;
      starterIndex = 0;
      for (int i = 0; i < result.Length; i++)
      {
        int combiningClass = GetCombiningClass(result[i]);
        if (i > 0)
        {
          // A char may combine with the starter when it directly follows a class 0 char or when
          // the char before it has a different class; an equal class blocks it.
          if (lastClass == 0 || lastClass != combiningClass)
          {
            char starter = result[starterIndex];
            char current = result[i];
            int composed = Compose(starter, current);
            if (composed != -1)
            {
              // On success the starter is replaced and the current char removed. i is stepped back
              // so the loop's i++ revisits the char that slid into position i, and lastClass is
              // taken from the char now before it, or reset to 0 when that char is the starter.
              result[starterIndex] = (char)composed;
              result.Remove(i, 1);
              i--;
              if (i == starterIndex)
              {
                lastClass = 0;
                continue;
              }
              else
              {
                lastClass = GetCombiningClass(result[i - 1]);
                continue;
              }
            }
          }
        }
        if (combiningClass == 0)
        {
          starterIndex = i;
        }
        lastClass = combiningClass;
      }

      return result.ToString();
    }

    /// <summary>
    /// The table holds flat (code, index) pairs sorted by code. A binary search over the pair
    /// number returns the index into ToolboxDesigner.categoryInstance, or -1 once the range narrows
    /// to one pair with no match.
    /// </summary>
    private static int FindDecomposition(char ch)
    {
      int[] table = LineSite.categoryInstance;

      int low = 0;
      int high = table.Length / 2;

      int code;
      while (true)
      {
        int middle = (low + high) / 2;
        code = table[middle * 2];
        if (ch == code)
        {
          return table[middle * 2 + 1];
        }

        if (middle == low)
        {
          break;
        }

        if (ch > code)
        {
          low = middle;
        }
        else
        {
          high = middle;
        }
      }
      return -1;
    }

    /// <summary>
    /// The high byte picks a row through ResourceSet.fontEnabled, where -1 gives class 0 for the
    /// whole 256-char block; otherwise the low byte picks the class. Example: 0x0301 reads row
    /// fontEnabled[3], column 1.
    /// </summary>
    private static int GetCombiningClass(char ch)
    {
      int highByte = ch >> 8;
      int lowByte = ch & 0xFF;
      int row = ResourceSet.fontEnabled[highByte];
      if (row > -1)
      {
        return ResourceSet.categoryInstance[row, lowByte];
      }
      return 0;
    }

    /// <summary>
    /// Passes repeat until one makes no swap. A nonzero mark whose class is lower than its
    /// predecessor's moves left past each char of higher class and stops at a class lower or equal,
    /// so it never crosses a starter.
    /// </summary>
    private static void ReorderCombiningMarks(StringBuilder text)
    {
      bool sorted = false;
      while (!sorted)
      {
        sorted = true;

        int previousClass = 0;
        if (text.Length > 0)
        {
          previousClass = GetCombiningClass(text[0]);
        }

        for (int i = 0; i < text.Length - 1; i++)
        {
          int currentClass = GetCombiningClass(text[i + 1]);
          if (currentClass != 0)
          {
            if (previousClass > currentClass)
            {
              for (int j = i + 1; j > 0; j--)
              {
                if (GetCombiningClass(text[j - 1]) <= currentClass)
                {
                  break;
                }
                char swap = text[j];
                text[j] = text[j - 1];
                text[j - 1] = swap;

                sorted = false;
              }
              // After the move the higher class sits at i+1, so it becomes previousClass for the
              // next comparison.
              currentClass = previousClass;
            }
          }
          previousClass = currentClass;
        }
      }
    }

    /// <summary>
    /// Returns -1 when the high byte is beyond the row index or maps to no row; otherwise the low
    /// byte selects the composition index.
    /// </summary>
    private static int GetCompositionIndex(char ch)
    {
      if ((ch >> 8) >= ConnectionInfo.previousUri.Length)
      {
        return -1;
      }
      int row = ConnectionInfo.previousUri[ch >> 8];
      if (row == -1)
      {
        return -1;
      }
      return ConnectionInfo.optionsLength[row, ch & 255];
    }

    /// <summary>
    /// Hangul is tried first. A first-char index in [parentUrl, pathPosition) means that char
    /// composes with a single partner only, and a second-char index at or above pathPosition means
    /// that char composes with a single first char only. Otherwise the first index must be below
    /// rootId and the second in [rootId, parentUrl), and categoryInstance[first][second - rootId]
    /// gives the composite, with 0 meaning none.
    /// </summary>
    private static int Compose(char first, char second)
    {
      int hangul = ComposeHangul(first, second);
      if (hangul != -1)
      {
        return hangul;
      }

      int firstIndex = GetCompositionIndex(first);
      if (firstIndex >= ConnectionInfo.parentUrl && firstIndex < ConnectionInfo.pathPosition)
      {
        if (second == ConnectionInfo.fontEnabled[firstIndex - ConnectionInfo.parentUrl, 0])
        {
          return ConnectionInfo.fontEnabled[firstIndex - ConnectionInfo.parentUrl, 1];
        }
        return -1;
      }

      int secondIndex = GetCompositionIndex(second);
      if (secondIndex >= ConnectionInfo.pathPosition)
      {
        if (first == ConnectionInfo.userDataCollection[secondIndex - ConnectionInfo.pathPosition, 0])
        {
          return ConnectionInfo.userDataCollection[secondIndex - ConnectionInfo.pathPosition, 1];
        }
        return -1;
      }

      if (firstIndex >= 0 && firstIndex < ConnectionInfo.rootId && secondIndex >= ConnectionInfo.rootId && secondIndex < ConnectionInfo.parentUrl)
      {
        char[] pairs = ConnectionInfo.categoryInstance[firstIndex];
        if (secondIndex - ConnectionInfo.rootId < pairs.Length)
        {
          char composed = pairs[secondIndex - ConnectionInfo.rootId];
          if (composed == 0)
          {
            return -1;
          }
          return composed;
        }
      }
      return -1;
    }

    /// <summary>
    /// Example: 0xAC01 gives index 1, leading 0x1100 + 1/588 = 0x1100, vowel 0x1161 + (1 % 588)/28
    /// = 0x1161 and trailing 0x11A7 + 1 = 0x11A8, so three chars. 0xAC00 gives trailing equal to
    /// TBase and yields two.
    /// </summary>
    private static string DecomposeHangul(char ch)
    {
      int index = ch - SBase;
      if (index < 0 || index >= SCount)
      {
        return ch.ToString();
      }
      StringBuilder result = new StringBuilder();
      int leading = LBase + (index / NCount);
      int vowel = VBase + ((index % NCount) / TCount);
      int trailing = TBase + (index % TCount);
      result.Append((char)leading);
      result.Append((char)vowel);
      if (trailing != TBase)
      {
        result.Append((char)trailing);
      }
      return result.ToString();
    }

    /// <summary>
    /// Leading consonant plus vowel gives a syllable without a trailing consonant: 0x1100 with
    /// 0x1161 gives SBase + 0 = 0xAC00. Such a syllable (syllableIndex % 28 == 0) plus a trailing
    /// char adds the trailing offset: 0xAC00 with 0x11A8 gives 0xAC01.
    /// </summary>
    private static int ComposeHangul(char first, char second)
    {
      int leadingIndex = first - LBase;
      if (0 <= leadingIndex && leadingIndex < LCount)
      {
        int vowelIndex = second - VBase;
        if (0 <= vowelIndex && vowelIndex < VCount)
        {
          return SBase + ((leadingIndex * VCount + vowelIndex) * TCount);
        }
      }

      int syllableIndex = first - SBase;
      if (0 <= syllableIndex && syllableIndex < SCount && (syllableIndex % TCount) == 0)
      {
        int trailingIndex = second - TBase;
        if (0 <= trailingIndex && trailingIndex <= TCount)
        {
          return first + trailingIndex;
        }
      }
      return -1;
    }
  }
}
