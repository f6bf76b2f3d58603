/*
 * Wraps a number format dictionary and maps each property onto one of its keys, reading through
 * the dictionary's lookup helpers and writing new COS objects on set. The public constructor
 * builds a new dictionary typed NumberFormat, while the internal one adopts an existing
 * dictionary, which is how PdfNumberFormatCollection wraps the entries of a loaded array.
 * Precision and Denominator share the /D key, so whichever was set last decides what both return.
 */
using System;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.Spatial
{
    /// <summary>
    /// Represents PDF number format.
    /// </summary>
    public class PdfNumberFormat
    {
        /// <summary>
        /// Properties read and write this dictionary with no cached copies, so edits are seen at
        /// once by anything holding the same dictionary.
        /// </summary>
        private PdfCosDictionary cosNumberFormat;

        /// <summary>
        /// Initializes new instance of PdfNumberFormat class.
        /// </summary>
        public PdfNumberFormat()
        {
            this.cosNumberFormat = new PdfCosDictionaryContainer();
            this.cosNumberFormat[PdfNames.Type] = PdfNames.NumberFormat;
        }

        /// <summary>
        /// Uses the passed dictionary as it stands; no Type entry is added.
        /// </summary>
        internal PdfNumberFormat(PdfCosDictionary cosNumberFormat)
        {
            this.cosNumberFormat = cosNumberFormat;
        }

        internal PdfCosDictionary CosDictionary
        {
            get { return this.cosNumberFormat; }
        }

        /// <summary>
        /// Gets or sets the measure unit's label.
        /// </summary>
        public string MeasureUnit
        {
            get
            {
                return this.cosNumberFormat.SelectSolution("/U", null);
            }
            set
            {
                if (value == null)
                {
                    // MeasureUnit cannot be cleared, unlike the separator, prefix and suffix
                    // strings, where assigning null writes null to the key.
                    throw new ArgumentNullException("MeasureUnit");
                }
                this.cosNumberFormat[PdfNames.U] = new PdfCosString(value);
            }
        }

        /// <summary>
        /// Gets or sets the conversion factor.
        /// </summary>
        public double ConversionFactor
        {
            get { return this.cosNumberFormat.DeployNode("/C", 0d); }
            set { this.cosNumberFormat[PdfNames.C] = new PdfCosNumber(value); }
        }

        /// <summary>
        /// Gets or sets the method for displaying fractional values.
        /// </summary>
        public PdfFractionDisplay FractionDisplay
        {
            get
            {
                PdfFractionDisplay fractionDisplay = PdfFractionDisplay.Decimal;
                // Any /F value other than "/F", "/R" or "/T", "/D" included, is reported as
                // Decimal.
                string fractionName = this.cosNumberFormat.SelectSolution("/F", "/D");
                if (fractionName == "/F")
                {
                    fractionDisplay = PdfFractionDisplay.Fraction;
                }
                else if (fractionName == "/R")
                {
                    fractionDisplay = PdfFractionDisplay.Round;
                }
                else if (fractionName == "/T")
                {
                    fractionDisplay = PdfFractionDisplay.Truncate;
                }
                return fractionDisplay;
            }
            set
            {
                // A value outside the four named cases matches no branch and leaves the /F entry
                // unchanged.
                switch (value)
                {
                    case PdfFractionDisplay.Decimal:
                        this.cosNumberFormat[PdfNames.F] = PdfNames.D;
                        break;
                    case PdfFractionDisplay.Fraction:
                        this.cosNumberFormat[PdfNames.F] = PdfNames.F;
                        break;
                    case PdfFractionDisplay.Round:
                        this.cosNumberFormat[PdfNames.F] = PdfNames.R;
                        break;
                    case PdfFractionDisplay.Truncate:
                        this.cosNumberFormat[PdfNames.F] = PdfNames.T;
                        break;
                }
            }
        }

        /// <summary>
        /// Gets or sets number of decimal places to be displayed.
        /// </summary>
        public int Precision
        {
            get { return this.cosNumberFormat.InsertDrive("/D", -1); }
            set
            {
                // Only multiples of ten pass: 0, 10, 100 and -10 are accepted, while 1 or 25
                // throw.
                if (value % 10 != 0)
                {
                    throw new ArgumentOutOfRangeException("Precision");
                }
                // This writes the same /D key as Denominator and replaces any denominator stored
                // there.
                this.cosNumberFormat[PdfNames.D] = new PdfCosNumber(value);
            }
        }

        /// <summary>
        /// Gets or sets the fractional denominator.
        /// </summary>
        public int Denominator
        {
            get { return this.cosNumberFormat.InsertDrive("/D", -1); }
            set
            {
                // Zero is the only rejected value; negative denominators are accepted.
                if (value == 0)
                {
                    throw new ArgumentOutOfRangeException("Denominator");
                }
                // Overwrites /D, so Precision then returns this denominator as well.
                this.cosNumberFormat[PdfNames.D] = new PdfCosNumber(value);
            }
        }

        /// <summary>
        /// Gets or sets the reduction option.
        /// </summary>
        public bool ReduceFraction
        {
            get { return this.cosNumberFormat.ExitClient("/FD", false); }
            set
            {
                // Writes the shared True and False instances instead of creating new boolean
                // objects.
                this.cosNumberFormat[PdfNames.FD] = value ? PdfCosBoolean.True : PdfCosBoolean.False;
            }
        }

        /// <summary>
        /// Gets or sets the thousands separator.
        /// </summary>
        public string ThousandsSeparator
        {
            get { return this.cosNumberFormat.SelectSolution("/RT", null); }
            set
            {
                if (value != null)
                {
                    this.cosNumberFormat[PdfNames.RT] = new PdfCosString(value);
                }
                else
                {
                    this.cosNumberFormat[PdfNames.RT] = null;
                }
            }
        }

        /// <summary>
        /// Gets or sets the decimal separator.
        /// </summary>
        public string DecimalSeparator
        {
            get { return this.cosNumberFormat.SelectSolution("/RD", null); }
            set
            {
                if (value != null)
                {
                    this.cosNumberFormat[PdfNames.RD] = new PdfCosString(value);
                }
                else
                {
                    this.cosNumberFormat[PdfNames.RD] = null;
                }
            }
        }

        /// <summary>
        /// Gets or sets the prefix.
        /// </summary>
        public string Prefix
        {
            get { return this.cosNumberFormat.SelectSolution("/PS", null); }
            set
            {
                if (value != null)
                {
                    this.cosNumberFormat[PdfNames.PS] = new PdfCosString(value);
                }
                else
                {
                    this.cosNumberFormat[PdfNames.PS] = null;
                }
            }
        }

        /// <summary>
        /// Gets or sets the suffix.
        /// </summary>
        public string Suffix
        {
            get { return this.cosNumberFormat.SelectSolution("/SS", null); }
            set
            {
                if (value != null)
                {
                    this.cosNumberFormat[PdfNames.SS] = new PdfCosString(value);
                }
                else
                {
                    this.cosNumberFormat[PdfNames.SS] = null;
                }
            }
        }

        /// <summary>
        /// Gets or sets how measure unit is displayed.
        /// </summary>
        public bool DisplayMeasureUnitAsPrefix
        {
            // True only when /O is exactly "/P"; "/S" and any other name read as the unit
            // following the number.
            get { return this.cosNumberFormat.SelectSolution("/O", "/S") == "/P"; }
            set
            {
                this.cosNumberFormat[PdfNames.O] = value ? PdfNames.P : PdfNames.S;
            }
        }
    }
}
