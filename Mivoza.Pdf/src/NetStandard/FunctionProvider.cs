/*
 * Normalizes Korean and other text in three ordered passes over one StringBuilder: decomposition,
 * canonical reordering, then recomposition. OpenTreeNode first splits each precomposed Hangul
 * syllable into conjoining jamo by arithmetic on the constants below, and replaces other
 * characters found in a sorted pair table with strings from TextFileOptions.idLength.
 * SortCombiningMarks then puts characters with a nonzero class, as looked up in the ActionLayout
 * tables, into ascending class order between starters. Last, the composition loop merges each
 * following character into the most recent starter through ComposePair, which tries Hangul
 * arithmetic before the OutlineStack tables.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;


namespace Mivoza.Pdf.NetStandard
{
    class FunctionProvider
    {
        /// <summary>
        /// First precomposed Hangul syllable; syllable index is the offset from this code point.
        /// </summary>
        private const int HangulBase = 0xAC00;

        private const int LeadBase = 0x1100;
        private const int VowelBase = 0x1161;
        /// <summary>
        /// One below the first trailing jamo, so a trail index of 0 means the syllable has no final
        /// consonant.
        /// </summary>
        private const int TrailBase = 0x11A7;

        private const int LeadCount = 19;
        private const int VowelCount = 21;
        private const int TrailCount = 28;
        /// <summary>
        /// 21 vowels × 28 trail values gives 588 syllables for each leading consonant.
        /// </summary>
        private static readonly int SyllablesPerLead = VowelCount * TrailCount;
        /// <summary>
        /// 19 × 588 gives 11172 syllables, so the last one is 0xAC00 + 11171 = 0xD7A3.
        /// </summary>
        private static readonly int SyllableCount = LeadCount * SyllablesPerLead;


        /// <summary>
        /// 한글 음절을 초성, 중성, 종성으로 분리하고 정렬한 뒤 다시 결합
        /// </summary>
        internal static string OpenTreeNode(string text)
        {
            StringBuilder result = new StringBuilder();

            for (int i = 0; i < text.Length; i++)
            {
                char ch = text[i];

                // The range check reaches 0xD7AF, but DecomposeSyllable returns code points above
                // 0xD7A3 unchanged.
                if (ch >= HangulBase && ch <= 0xD7AF)
                    result.Append(DecomposeSyllable(ch));
                else
                {
                    // The value found is an index into TextFileOptions.idLength, not a position in
                    // the lookup table itself.
                    int index = FindCompatibilityIndex(ch);
                    if (index == -1)
                        result.Append(ch);
                    else
                        result.Append(TextFileOptions.idLength[index]);
                }
            }

            // Reordering must come before composition so that marks meet their starter in class
            // order.
            SortCombiningMarks(result);

            int lastClass = 0;
            int starterIndex = 0;

            // starterIndex is the last class-0 character, and lastClass is the class of the
            // previous character that was kept; both decide whether result[i] may merge into the
            // starter.
            for (int i = 0; i < result.Length; i++)
            {
                int combiningClass = GetCombiningClass(result[i]);

                if (i > 0)
                {
                    // A character may join the starter if it follows a class-0 character or its
                    // class differs from the previous kept one.
                    if (lastClass == 0 || lastClass != combiningClass)
                    {
                        char temp = result[starterIndex];

                        int composed = ComposePair(temp, result[i]);
                        if (composed != -1)
                        {
                            result[starterIndex] = (char)composed;
                            // Removing the merged character shifts the rest left, so i is stepped
                            // back to examine the character that now sits at position i.
                            result.Remove(i, 1);
                            i--;

                            // The merged character was directly after the starter, so the next
                            // character again sees a starter before it.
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
                    starterIndex = i;


                lastClass = combiningClass;
            }

            return result.ToString();
        }


        /// <summary>
        /// 호환 문자 표에서 이진검색으로 해당 문자의 인덱스를 찾는다.
        /// 찾지 못하면 -1을 돌려준다.
        /// </summary>
        private static int FindCompatibilityIndex(char ch)
        {
            // The table is a flat array of pairs: ascending keys at even positions and results at
            // odd ones; right counts pairs.
            int left = 0, right = AddinOptions.idLength.Length / 2;

            while (true)
            {
                int middle = (left + right) >> 1;

                int tmp = AddinOptions.idLength[middle * 2];

                if (ch == tmp)
                    return AddinOptions.idLength[middle * 2 + 1];

                // Once middle equals left, the range holds only the pair just compared, so the
                // character is not in the table.
                if (middle == left)
                    return -1;

                if (ch > tmp)
                    left = middle;
                else
                    right = middle;
            }
        }


        /// <summary>
        /// 문자의 결합 순서 값을 조사한다. (0이면 시작 문자)
        /// </summary>
        private static int GetCombiningClass(char ch)
        {
            int page = ch >> 8;
            int offset = ch & 0xFF;

            // A row of -1 gives every character on that 256-character page class 0.
            int uni = ActionLayout.parentGenerator[page];
            if (uni > -1)
                return ActionLayout.idLength[uni, offset];
            return 0;
        }

        /// <summary>
        /// 초성-중성-종성의 정렬
        /// </summary>
        private static void SortCombiningMarks(StringBuilder text)
        {
            bool sorted = false;
            // Passes repeat until one makes no swap.
            while (!sorted)
            {
                sorted = true;

                int prevClass = 0;
                if (text.Length > 0)
                    prevClass = GetCombiningClass(text[0]);

                for (int i = 0; i < text.Length - 1; i++)
                {
                    int nextClass = GetCombiningClass(text[i + 1]);
                    // Starters (class 0) are never moved; a mark with a lower class than its
                    // predecessor is carried backward.
                    if (nextClass != 0 && prevClass > nextClass)
                    {
                        for (int j = i + 1; j > 0; j--)
                        {
                            // Stopping at a class ≤ its own keeps equal classes in original order,
                            // and a starter always stops it.
                            if (GetCombiningClass(text[j - 1]) <= nextClass)
                                break;

                            char swap = text[j];
                            text[j] = text[j - 1];
                            text[j - 1] = swap;

                            sorted = false;
                        }
                        // The character now at i + 1 is the one moved forward, so its class
                        // carries on as prevClass.
                        nextClass = prevClass;
                    }
                    prevClass = nextClass;
                }
            }
        }

        /// <summary>
        /// 문자코드의 종류를 조사한다.
        /// </summary>
        private static int GetJamoType(char ch)
        {
            // Characters whose page lies beyond the table, or whose page row is -1, have no jamo
            // type.
            if ((ch >> 8) >= OutlineStack.windowHandle.Length)
                return -1;
            int row = OutlineStack.windowHandle[ch >> 8];
            if (row == -1)
                return -1;
            return OutlineStack.handlerLength[row, ch & 0xff];
        }

        /// <summary>
        /// 초성-중성-종성의 결합
        /// 예: [ㄱ][ㅣ] [ㄴ]-> [기][ㄴ]
        /// </summary>
        private static int ComposePair(char first, char second)
        {
            // Arithmetic Hangul composition is tried first; the type tables handle every other
            // pair.
            int composed = ComposeSyllable(first, second);
            if (composed != -1)
                return composed;

            int c1 = GetJamoType(first);
            // A first character with a type in [addressCollection, versionPosition) has one
            // partner, and the result is settled here.
            if (OutlineStack.addressCollection <= c1 && c1 < OutlineStack.versionPosition)
            {
                if (second == OutlineStack.parentGenerator[c1 - OutlineStack.addressCollection, 0])
                    return OutlineStack.parentGenerator[c1 - OutlineStack.addressCollection, 1];
                return -1;
            }

            // A second character with a type of versionPosition or above has one fixed partner,
            // held in previousKeywords.
            int c2 = GetJamoType(second);
            if (OutlineStack.versionPosition <= c2)
            {
                if (first == OutlineStack.previousKeywords[c2 - OutlineStack.versionPosition, 0])
                    return OutlineStack.previousKeywords[c2 - OutlineStack.versionPosition, 1];
                return -1;
            }

            // Otherwise the pair is looked up in a per-first-type row indexed by the second
            // character's type offset.
            if (0 <= c1 && c1 < OutlineStack.childKeywords && OutlineStack.childKeywords <= c2 && c2 < OutlineStack.addressCollection)
            {
                char[] arr = OutlineStack.idLength[c1];
                if (c2 - OutlineStack.childKeywords < arr.Length)
                {
                    char value = arr[c2 - OutlineStack.childKeywords];
                    // A zero entry means the pair does not combine.
                    if (value == 0)
                        return -1;
                    return value;
                }
            }
            return -1;
        }


        /// <summary>
        /// 한글 음절('각')에 대해서 합성형 한글 코드열('[ㄱ][ㅏ][ㄱ]')을 만든다.
        /// </summary>
        private static string DecomposeSyllable(char ch)
        {
            int syllableIndex = ch - HangulBase;

            if (syllableIndex < 0 || syllableIndex >= SyllableCount)
                return ch.ToString();

            StringBuilder retval = new StringBuilder();

            // Example: '각' is 0xAC01, index 1, giving lead 0x1100 + 1/588 = 0x1100, vowel 0x1161 +
            // 1/28 = 0x1161 and trail 0x11A7 + 1 = 0x11A8.
            int choseong = LeadBase + syllableIndex / SyllablesPerLead;

            int junseong = VowelBase + (syllableIndex % SyllablesPerLead) / TrailCount;
            int jongseong = TrailBase + syllableIndex % TrailCount;

            retval.Append((char)choseong);
            retval.Append((char)junseong);
            // Trail index 0 means no final consonant, so only two jamo are emitted.
            if (jongseong != TrailBase)
                retval.Append((char)jongseong);

            return retval.ToString();
        }

        /// <summary>
        /// 초성-중성, 음절-종성의 결합
        /// 예: [ㄱ][ㅣ] -> [기]
        /// </summary>
        private static int ComposeSyllable(char first, char second)
        {
            // Lead plus vowel: 0x1100 and 0x1161 give 0xAC00 + (0 × 21 + 0) × 28 = 0xAC00.
            int a0 = first - LeadBase;

            if (0 <= a0)
                if (a0 < LeadCount)
                {
                    int index = second - VowelBase;
                    if (0 <= index && index < VowelCount)
                        return (HangulBase + (a0 * VowelCount + index) * TrailCount);
                }

            int a1 = first - HangulBase;

            // Only a syllable with no final consonant (index divisible by 28) can take a trail;
            // 0xAC00 with 0x11A8 gives 0xAC00 + 1 = 0xAC01.
            if (0 <= a1 && a1 < SyllableCount && (a1 % TrailCount == 0))
            {
                int index = second - TrailBase;
                if (0 <= index && index <= TrailCount)
                    return (first + index);
            }

            return -1;
        }
    }
}
