namespace Mivoza.Pdf.NetStandard
{
    internal class UnicodeNormalizer
    {
        

        #region Constant And Static Fields
        private const int syllableBase = 44032;
        private const int leadingBase = 4352;
        private const int vowelBase = 4449;
        private const int trailingBase = 4519;
        private const int leadingCount = 19;
        private const int vowelCount = 21;
        private const int trailingCount = 28;
        /// <summary>
        /// 21 * 28 = 588 syllables share each leading consonant, and 19 * 588 = 11172 syllables in
        /// total.
        /// </summary>
        private static readonly int syllablesPerLeading = vowelCount * trailingCount;
        private static readonly int syllableCount = leadingCount * syllablesPerLeading;
        #endregion

        #region Methods
        internal static string QuoteResource(string text)
        {
            var result = new System.Text.StringBuilder();
            var position = 0;
            char current;
            int decompositionIndex;
            while (position < text.Length)
            {
                current = text[position];
                // Covers the whole precomposed Hangul block; code points past the last syllable
                // are returned unchanged by DecomposeHangul.
                if (current >= syllableBase && current <= 55215)
                {
                    result.Append(DecomposeHangul(current));
                }
                else
                {
                    decompositionIndex = FindDecompositionIndex(current);
                    if (decompositionIndex == -1)
                    {
                        result.Append(current);
                    }
                    else
                    {
                        result.Append(CompatibilityDecompositions.decompositionStrings[decompositionIndex]);
                    }
                }
                position++;
            }
            // Marks must be in canonical order before composing, because the composition pass
            // relies on combining classes being non-decreasing after each starter.
            ReorderCombiningMarks(result);
            var lastClass = 0;
            var starterIndex = 0;
            for (var i = 0; i < result.Length; i++)
            {
                var combiningClass = GetCombiningClass(result[i]);
                if (i > 0)
                {
                    // A mark can join the starter only if nothing between them has the same or a
                    // higher class. Equal classes block it, and class 0 right after the starter
                    // never blocks.
                    if (lastClass == 0 || lastClass != combiningClass)
                    {
                        var starter = result[starterIndex];
                        var mark = result[i];
                        var composed = ComposePair(starter, mark);
                        if (composed != -1)
                        {
                            result[starterIndex] = (char)composed;
                            // Removing the composed mark shifts the next character into position
                            // i. The decrement makes the loop visit it next.
                            result.Remove(i, 1);
                            i--;
                            // When the mark sat right after the starter, nothing is left between
                            // them, so the next character is unblocked.
                            if (i == starterIndex)
                            {
                                lastClass = 0;
                                continue;
                            }
                            lastClass = GetCombiningClass(result[i - 1]);
                            continue;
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
        /// The table holds pairs of key and result index, sorted by key. The search keeps low
        /// inclusive and high exclusive, and returns -1 when the range shrinks to one entry that
        /// doesn't match.
        /// </summary>
        private static int FindDecompositionIndex(char character)
        {
            var low = 0;
            var high = CompatibilityDecompositionIndex.entries.Length / 2;
            while (true)
            {
                var middle = (low + high) / 2;
                int key = CompatibilityDecompositionIndex.entries[middle * 2];

                if (character == key)
                {
                    return CompatibilityDecompositionIndex.entries[middle * 2 + 1];
                }
                if (middle == low)
                {
                    return -1;
                }
                if (character > key)
                {
                    low = middle;
                }
                else
                {
                    high = middle;
                }
            }
        }

        private static int GetCombiningClass(char character)
        {
            // Two-level table: the high byte picks a page, and the low byte picks the entry within
            // it. A page index of -1 means every character on that page has class 0.
            var page = character >> 8;
            var offset = character & 255;
            var pageIndex = CanonicalCombiningClasses.pageRows[page];
            return pageIndex > -1 ? CanonicalCombiningClasses.combiningClasses[pageIndex, offset] : 0;
        }
        
        private static void ReorderCombiningMarks(System.Text.StringBuilder text)
        {
            var sorted = false;
            while (!sorted)
            {
                sorted = true;
                var previousClass = 0;
                if (text.Length > 0)
                {
                    previousClass = GetCombiningClass(text[0]);
                }
                var position = 0;
                // Class-0 characters are never moved. A pass that makes no swap leaves sorted true
                // and ends the loop.
                while (position < text.Length - 1)
                {
                    var nextClass = GetCombiningClass(text[position + 1]);
                    if (nextClass != 0 && previousClass > nextClass)
                    {
                        // Bubble sort only swaps adjacent out-of-order elements.
                        for (var index = position + 1; index > 0; index--)
                        {
                            if (GetCombiningClass(text[index - 1]) <= nextClass)
                            {
                                break;
                            }
                            var swap = text[index];
                            text[index] = text[index - 1];
                            text[index - 1] = swap;
                            sorted = false;
                        }
                        // The character carrying the old previous class has moved forward into
                        // position + 1, so that class is compared against the next one.
                        nextClass = previousClass;
                    }
                    previousClass = nextClass;
                    position++;
                }

            }
        }
        private static int GetCompositionIndex(char character)
        {
            // Characters whose page lies past the table have no composition data.
            if (character >> 8 >= CanonicalCompositions.pageIndexes.Length)
            {
                return -1;
            }
            var pageIndex = CanonicalCompositions.pageIndexes[character >> 8];
            if (pageIndex == -1)
            {
                return -1;
            }
            return CanonicalCompositions.characterIndexes[pageIndex, character & 255];
        }

        private static int ComposePair(char first, char second)
        {
            var hangul = ComposeHangul(first, second);
            if (hangul != -1)
            {
                return hangul;
            }

            // Index ranges split characters into groups: below firstColumnIndex are firsts with a
            // row of partners, up to firstSingleFirstIndex are seconds, up to firstSingleSecondIndex are firsts
            // with a single partner, and from there on are seconds with a single partner.
            var left = GetCompositionIndex(first);
            if (left >= CanonicalCompositions.firstSingleFirstIndex && left < CanonicalCompositions.firstSingleSecondIndex)
            {
                if (second == CanonicalCompositions.singleFirstPairs[left - CanonicalCompositions.firstSingleFirstIndex, 0])
                {
                    return CanonicalCompositions.singleFirstPairs[left - CanonicalCompositions.firstSingleFirstIndex, 1];
                }
                return -1;
            }
            var right = GetCompositionIndex(second);
            if (right >= CanonicalCompositions.firstSingleSecondIndex)
            {
                if (first == CanonicalCompositions.singleSecondPairs[right - CanonicalCompositions.firstSingleSecondIndex, 0])
                {
                    return CanonicalCompositions.singleSecondPairs[right - CanonicalCompositions.firstSingleSecondIndex, 1];
                }
                return -1;
            }

            if ((left >= 0 && left < CanonicalCompositions.firstColumnIndex && right >= CanonicalCompositions.firstColumnIndex &&
                right < CanonicalCompositions.firstSingleFirstIndex))
            {
                var compositions = CanonicalCompositions.composites[left];
                var column = right - CanonicalCompositions.firstColumnIndex;

                if (column < compositions.Length)
                {
                    var lookup = compositions[column];
                    // A zero entry marks a pair that has no composite.
                    if (lookup == 0)
                    {
                        return -1;
                    }
                    return lookup;
                }
            }

            return -1;
        }

        private static string DecomposeHangul(char character)
        {
            // Example: 44033 gives index 1, so leading 4352 + 1 / 588 = 4352, vowel 4449 + (1 %
            // 588) / 28 = 4449, trailing 4519 + 1 = 4520.
            var syllableIndex = character - syllableBase;
            if (syllableIndex < 0 || syllableIndex >= syllableCount)
            {
                return character.ToString();
            }
            var value = new System.Text.StringBuilder();
            var leading = leadingBase + syllableIndex / syllablesPerLeading;
            var vowel = vowelBase + (syllableIndex % syllablesPerLeading) / trailingCount;
            var trailing = trailingBase + (syllableIndex % trailingCount);
            value.Append((char)leading);
            value.Append((char)vowel);
            // A trailing index of 0 means the syllable has no final consonant, so only two jamo
            // are emitted.
            if (trailing != trailingBase)
            {
                value.Append((char)trailing);
            }
            return value.ToString();
        }

        private static int ComposeHangul(char first, char second)
        {
            var leadingIndex = first - leadingBase;
            int vowelIndex;
            if ((0 <= leadingIndex) && (leadingIndex < leadingCount))
            {
                vowelIndex = second - vowelBase;
                if ((0 <= vowelIndex) && (vowelIndex < vowelCount))
                {
                    // A leading consonant plus a vowel gives the LV syllable, with trailing index
                    // 0.
                    return (syllableBase + (((leadingIndex * vowelCount) + vowelIndex) * trailingCount));
                }
            }
            var syllableIndex = first - syllableBase;
            // A trailing consonant may only be added to an LV syllable, one whose index is a
            // multiple of 28.
            if (((0 <= syllableIndex) && (syllableIndex < syllableCount)) && ((syllableIndex % trailingCount) == 0))
            {
                var trailingIndex = second - trailingBase;
                // Index 0 is trailingBase itself, which stands for no final consonant, so it is
                // excluded.
                if ((0 < trailingIndex) && (trailingIndex < trailingCount))
                {
                    return (first + trailingIndex);
                }
            }
            return -1;
        }
        #endregion
    }
}
