using System;
using System.Linq;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using System.ComponentModel;
using Mivoza.Pdf.Graphics;

namespace Mivoza.Pdf.PdfFunctions
{
    /// <summary>
    /// Represents implementaion of the base class for all types of the functions supported in PDF.
    /// </summary>
    public abstract class PdfFunction
    {
        /// <summary>
        /// The dictionary is the only storage; every property reads and writes through it, so edits
        /// appear in the document.
        /// </summary>
        private PdfCosDictionary m_dictionary;

        internal PdfFunction(PdfCosDictionary dictionary)
        {
            m_dictionary = dictionary;
        }

        /// <summary>
        /// Initializes new instance of the PdfFunction.
        /// </summary>
        public PdfFunction()
        {
            m_dictionary = new PdfCosDictionaryContainer();
        }

        /// <summary>
        /// Gets or sets the underlaying CosDictionary.
        /// </summary>
        internal PdfCosDictionary CosDictionary
        {
            get
            {
                return m_dictionary;
            }

            set
            {
                m_dictionary = value;
            }
        }

        /// <summary>
        /// Each input takes a min/max pair in Domain; e.g. 4 numbers means 2 inputs.
        /// </summary>
        internal int InputDimension
        {
            get
            {
                return this.Domain is null ? 0 : this.Domain.Length / 2;
            }
        }

        /// <summary>
        /// Each output takes a min/max pair in Range; zero when Range is absent, which subclasses
        /// may refine.
        /// </summary>
        internal virtual int OutputConstraint
        {
            get
            {
                return this.Range is null ? 0 : this.Range.Length / 2;
            }
        }

        /// <summary>
        /// Gets or sets the domain of the function.
        /// </summary>
        public double[] Domain
        {
            get
            {
                double[] domain = null;

                if (CosDictionary[PdfNames.Domain] is PdfCosArray)
                {
                    domain = ((PdfCosArray)CosDictionary[PdfNames.Domain]).ReplaceContext();
                }

                return domain;
            }
            // Domain cannot be removed: null throws, unlike Range, where null clears the entry.
            set
            {
                if (value is null)
                    throw new ArgumentNullException("Domain");

                CosDictionary[PdfNames.Domain] = new PdfCosArray(value);
            }
        }

        /// <summary>
        /// Gets or sets the range of the function.
        /// </summary>
        public double[] Range
        {
            get
            {
                double[] range = null;

                if (CosDictionary[PdfNames.Range] is PdfCosArray)
                {
                    range = ((PdfCosArray)CosDictionary[PdfNames.Range]).ReplaceContext();
                }

                return range;
            }
            set
            {
                if (value != null)
                {
                    CosDictionary[PdfNames.Range] = new PdfCosArray(value);
                }
                else
                {
                    CosDictionary[PdfNames.Range] = null;
                }
            }
        }

        /// <summary>
        /// Creates a PDF function from raw PDF data.
        /// </summary>
        /// <param name="cosFunction">A raw data.</param>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static PdfFunction CreateFromCosFunction(PdfCosDictionary cosFunction)
        {
            // Unknown or missing function types return null, so callers must handle null.
            PdfFunction result = null;

            // The FunctionType key is a required entry in all function dictionaries.
            // Its value is integer that identifies the individual function type.
            switch (cosFunction.InsertDrive("/FunctionType", -1))
            {
                case 0:
                    {
                        result = new PdfSampleFunction(cosFunction);
                        break;
                    }
                case 2:
                    {
                        result = new PdfExponentialFunction(cosFunction);
                        break;
                    }
                case 3:
                    {
                        result = new PdfStitchingFunction(cosFunction);
                        break;
                    }
                case 4:
                    {
                        result = new PdfPostScriptFunction(cosFunction);
                        break;
                    }
            }

            return result;
        }

        internal virtual void UpdateAspect(PdfColorSpace colorSpace)
        {
        }

        /// <summary>
        /// Calculates the value of the input.
        /// </summary>
        /// <param name="input">input signal.</param>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public virtual double[] Calculate(double[] input)
        {
            // The base returns null; only subclasses that override it compute values.
            return null;
        }
    }
}
