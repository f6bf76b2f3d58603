/*
 * Text and page helpers for PDF output: one detects Chinese, Japanese or Korean characters via
 * Unicode block names, the other turns a page-range string such as "1,3-5" into an ordered list of
 * page numbers, logging parts it cannot read.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace DrabeRia.Common.PdfGenerator.Core.Utilities
{
    static class PDFUtils
    {
        public static bool ContainsCJK(string s)
        {
            var pattern = @"\p{IsHangulJamo}" +
							  @"|\p{IsCJKRadicalsSupplement}" +
							  @"|\p{IsCJKSymbolsandPunctuation}" +
							  @"|\p{IsEnclosedCJKLettersandMonths}" +
							  @"|\p{IsCJKCompatibility}" +
							  @"|\p{IsCJKUnifiedIdeographsExtensionA}" +
							  @"|\p{IsCJKUnifiedIdeographs}" +
							  @"|\p{IsHangulSyllables}" +
							  @"|\p{IsHiragana}" +
							  @"|\p{IsKatakana}" +
							  @"|\p{IsCJKCompatibilityForms}";

            // Null or whitespace-only input is false; otherwise one character from any listed
            // block is enough.
            return !string.IsNullOrWhiteSpace(s) && new Regex(pattern).IsMatch(s);
        }

        internal static List<int> ExpandPageRange(string range, ILogger logger)
        {
            try
            {
                if (range == null)
                {
                    // A null range yields null, not an empty list, and so does any exception
                    // caught below.
                    return null;
                }

                List<int> pages = new List<int>();

                // Parts are read left to right and each page is added only the first time it
                // appears, so "1,3-5,4,x" gives [1, 3, 4, 5] and logs "x".
                string[] parts = range.Split(',');

                for (int i = 0; i < parts.Length; i++)
                {
                    // Empty parts, as in "1,,2", are skipped without logging.
                    if (parts[i].Trim().Length > 0)
                    {
                        int page;
                        if (int.TryParse(parts[i].Trim(), out page))
                        {
                            if (!pages.Contains(page))
                            {
                                pages.Add(page);
                            }
                        }
                        else
                        {
                            string[] subParts = parts[i].Split('-');

                            int startPage;
                            int endPage;

                            if (subParts.Length == 2 &&
                               int.TryParse(subParts[0].Trim(), out startPage) &&
                               int.TryParse(subParts[1].Trim(), out endPage))
                            {
                                // A range must rise strictly: "5-5" and "7-3" add no pages and are
                                // not logged.
                                if (endPage > startPage)
                                {
                                    for (int j = startPage; j <= endPage; j++)
                                    {
                                        if (!pages.Contains(j))
                                        {
                                            pages.Add(j);
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // Unparseable parts are logged at Information and skipped, so the
                                // rest of the range still counts.
                                logger.Log(LogLevel.Information, "bad range part: " + parts[i] + " in range:" + range);
                            }
                        }
                    }
                }

                return pages;
            }
            catch
            {
                logger.Log(LogLevel.Error, "Unable to parse pages - " + range);
                return null;
            }
        }
    }
}
