/*
 * Wraps a sort dictionary for a portfolio and reads and writes two of its entries: the names of
 * the fields to sort by under PdfNames.S and ascending flags under PdfNames.A. Each getter accepts
 * either an array or a single value and returns an array, or null when the entry is absent. Each
 * setter always writes an array. Names are stored escaped and slash-prefixed in the dictionary but
 * are plain strings in the public API.
 */
using System;

using Mivoza.Pdf.NetStandard;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.Portfolios
{
    /// <summary>
    /// Represents portfolio sort information.
    /// </summary>
    public class PdfPortfolioSortInformation
    {
        /// <summary>
        /// Either created here with its Type entry or taken from a loaded document; in both cases
        /// the properties edit this dictionary directly.
        /// </summary>
        private PdfCosDictionary dictionary;
        /// <summary>
        /// Initializes a new instance of the <see cref="Mivoza.Pdf.Portfolios.PdfPortfolioSortInformation"/> class.
        /// </summary>
        public PdfPortfolioSortInformation()
        {
            this.dictionary = new PdfCosDictionary();
            this.dictionary[PdfNames.Type] = PdfNames.CollectionSort;
        }

        /// <param name="sortInformationDictionary">Collection sort dictionary.</param>
        internal PdfPortfolioSortInformation(PdfCosDictionary sortInformationDictionary)
        {
            this.dictionary = sortInformationDictionary;
        }

        internal PdfCosDictionary UpdateRegistry
        {
            get
            {
                return this.dictionary;
            }
        }

        /// <summary>
        /// Gets or sets whether sort fileds are sorted in ascending order.
        /// </summary>
        /// <remarks>
        /// <para>
        /// If array length is less than sort fields array lenght rest of the values are assumed true.
        /// </para>
        /// </remarks>
        public bool[] Ascending
        {
            get
            {
                bool[] result = null;

                // A lone boolean is wrapped in a one-element array so that both stored forms go
                // through the same loop.
                PdfCosArray ascArray = this.dictionary[PdfNames.A] as PdfCosArray;
                if (ascArray == null)
                {
                    PdfCosBoolean asc = this.dictionary[PdfNames.A] as PdfCosBoolean;
                    if (asc != null)
                    {
                        ascArray = new PdfCosArray();
                        ascArray.Add(asc);
                    }
                }

                if (ascArray != null)
                {
                    result = new bool[ascArray.Length];
                    for (int i = 0; i < result.Length; i++)
                    {
                        // Elements that are not booleans count as true; for example, a stored
                        // [false 3] reads back as {false, true}.
                        PdfCosBoolean asc = ascArray[i] as PdfCosBoolean;
                        if (asc != null)
                        {
                            result[i] = asc.Value;
                        }
                        else
                        {
                            result[i] = true;
                        }
                    }
                }

                // Null means neither an array nor a boolean was stored, while an empty stored
                // array gives an empty result.
                return result;
            }
            set
            {
                // Null or an empty array removes the entry instead of writing an empty array.
                if (value == null || value.Length == 0)
                {
                    this.dictionary[PdfNames.A] = null;
                    return;
                }

                PdfCosArray ascArray = new PdfCosArray();

                for (int i = 0; i < value.Length; i++)
                {
                    // Even a single flag is stored as a one-element array.
                    ascArray.Add(new PdfCosBoolean(value[i]));
                }

                this.dictionary[PdfNames.A] = ascArray;
            }
        }
        /// <summary>
        /// Gets portfolio sort fields. At least one sort field must be specified. 
        /// The first key is considerd to be the primary key, the second key is a secondary key, and so on.
        /// </summary>
        public string[] SortFields
        {
            get
            {
                string[] result = null;

                PdfCosArray skArray = this.dictionary[PdfNames.S] as PdfCosArray;
                if (skArray == null)
                {
                    // A lone name is wrapped the same way as a lone boolean in Ascending.
                    PdfCosName s = this.dictionary[PdfNames.S] as PdfCosName;
                    if (s != null)
                    {
                        skArray = new PdfCosArray();
                        skArray.Add(s);
                    }
                }

                if (skArray != null)
                {
                    result = new string[skArray.Length];
                    for (int i = 0; i < result.Length; i++)
                    {
                        string name = skArray.GetElementAsString(i);
                        // The slash is stripped only when present, and the rest is then unescaped,
                        // so the result matches what the setter takes.
                        if (name.StartsWith("/"))
                        {
                            name = name.Substring(1);
                        }
                        name = PdfSyntaxHelper.UnescapeName(name);
                        result[i] = name;
                    }
                }

                return result;
            }
            set
            {
                if (value == null || value.Length == 0)
                {
                    // Unlike Ascending, an empty value cannot clear this entry and throws instead.
                    throw new ArgumentNullException("SortFields", "SortFields property cannot be null or empty.");
                }

                PdfCosArray skArray = new PdfCosArray();

                for (int i = 0; i < value.Length; i++)
                {
                    // Each field becomes an escaped name with a leading slash, so three fields
                    // give a three-element array.
                    string name = "/" + PdfSyntaxHelper.EscapeName(value[i]);
                    skArray.Add(new PdfCosName(name));
                }

                this.dictionary[PdfNames.S] = skArray;
            }
        }
    }
}
