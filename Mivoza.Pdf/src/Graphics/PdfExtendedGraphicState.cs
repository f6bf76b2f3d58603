/*
 * Wraps one PDF dictionary and exposes its overprint, blend-mode and alpha entries as typed
 * properties. Each getter reads its entry from the wrapped dictionary and passes a fallback value
 * as the second argument. Each setter writes a new COS object under the matching name. The public
 * constructor starts a new dictionary, while the internal constructor and UpdateRegistry let other
 * code wrap or swap in an existing one.
 */
using System;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.Graphics
{
    /// <summary>
    /// Used to define extended graphic state used with some rendering operations.
    /// </summary>
    public class PdfExtendedGraphicState
    {
        /// <summary>
        /// The single backing store for every property. Nothing is cached, so replacing it through
        /// UpdateRegistry changes what all getters return from then on.
        /// </summary>
        private PdfCosDictionaryContainer _cosDictionary;

        public PdfExtendedGraphicState()
            : this(new PdfCosDictionaryContainer())
        {
            // The chained constructor has already assigned _cosDictionary, so the Type entry is
            // written into the new dictionary.
            this._cosDictionary[PdfNames.Type] = PdfNames.ExtGState;
        }

        /// <summary>
        /// Does not add a Type entry, so a wrapped dictionary is used exactly as given.
        /// </summary>
        internal PdfExtendedGraphicState(PdfCosDictionaryContainer cosDictionary)
        {
            this._cosDictionary = cosDictionary;
        }

        /// <summary>
        /// The setter swaps the wrapped dictionary in place. Later reads and writes through every
        /// property go to the new one.
        /// </summary>
        internal PdfCosDictionaryContainer UpdateRegistry
        {
            get { return this._cosDictionary; }
            set { this._cosDictionary = value; }
        }

        /// <summary>
        /// Gets PDF dictionary of extended graphic state.
        /// </summary>
        public PdfCosDictionary CosDictionary
        {
            get { return this._cosDictionary; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether entities painted using stroking operations overprint.
        /// </summary>
        public bool StrokeOverprint
        {
            // Reads the /OP entry with false as the fallback argument. FillOverprint reads the
            // lower-case /op key, a separate entry.
            get { return this._cosDictionary.ExitClient("/OP", false); }
            set { this._cosDictionary[PdfNames.OP] = new PdfCosBoolean(value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether entities painted using non-stroking operations overprint.
        /// </summary>
        public bool FillOverprint
        {
            get { return this._cosDictionary.ExitClient("/op", false); }
            set { this._cosDictionary[PdfNames.op] = new PdfCosBoolean(value); }
        }

        /// <summary>
        /// Gets or sets the overprint mode.
        /// </summary>
        public int OverprintMode
        {
            // The value passed back for /OPM is cast to int, so a fractional stored number is
            // truncated toward zero, for example 1.7 becomes 1.
            get { return (int) this._cosDictionary.InsertDrive("/OPM", 0); }
            set { this._cosDictionary[PdfNames.OPM] = new PdfCosNumber(value); }
        }

        /// <summary>
        /// Gets or sets blend mode that shall be used when compositing colors.
        /// </summary>
        public PdfBlendMode BlendMode
        {
            get
            {
                // PdfBlendMode.None is returned for any name that matches none of the comparisons
                // below, including the "/None" fallback.
                PdfBlendMode blendMode =PdfBlendMode.None;
                // Names are compared with their leading slash, matching the "/" plus enum name
                // form that the setter writes.
                string blendModeString = this._cosDictionary.SelectSolution("/BM", "/None");

                if (blendModeString == "/Normal")
                {
                    blendMode= PdfBlendMode.Normal;
                }
                else if (blendModeString == "/Multiply")
                {
                    blendMode = PdfBlendMode.Multiply;
                }
                else if (blendModeString == "/Screen")
                {
                    blendMode = PdfBlendMode.Screen;
                }
                else if (blendModeString == "/Overlay")
                {
                    blendMode = PdfBlendMode.Overlay;
                }
                else if (blendModeString == "/Darken")
                {
                    blendMode = PdfBlendMode.Darken;
                }
                else if (blendModeString == "/Lighten")
                {
                    blendMode = PdfBlendMode.Lighten;
                }
                else if (blendModeString == "/ColorBurn")
                {
                    blendMode = PdfBlendMode.ColorBurn;
                }
                else if (blendModeString == "/ColorDodge")
                {
                    blendMode = PdfBlendMode.ColorDodge;
                }
                else if (blendModeString == "/HardLight")
                {
                    blendMode = PdfBlendMode.HardLight;
                }
                else if (blendModeString == "/SoftLight")
                {
                    blendMode = PdfBlendMode.SoftLight;
                }
                else if (blendModeString == "/Difference")
                {
                    blendMode = PdfBlendMode.Difference;
                }
                else if (blendModeString == "/Exclusion")
                {
                    blendMode = PdfBlendMode.Exclusion;
                }
                else if (blendModeString == "/Hue")
                {
                    blendMode = PdfBlendMode.Hue;
                }
                else if (blendModeString == "/Saturation")
                {
                    blendMode = PdfBlendMode.Saturation;
                }
                else if (blendModeString == "/Color")
                {
                    blendMode = PdfBlendMode.Color;
                }
                else if (blendModeString == "/Luminosity")
                {
                    blendMode = PdfBlendMode.Luminosity;
                }

                return blendMode;
            }
            set
            {
                // None is never written as a name. Instead the /BM entry is assigned null, so
                // reading it back goes through the "/None" fallback.
                if (value == PdfBlendMode.None)
                {
                    this._cosDictionary[PdfNames.BM] = null;
                    return;
                }

                // The enum member name gets a slash prefix, so Multiply is written as "/Multiply",
                // which the getter maps back to Multiply.
                this._cosDictionary[PdfNames.BM] = new PdfCosName("/" + value.ToString());
            }
        }

        /// <summary>
        /// Gets or sets a stroking alpha constant.
        /// </summary>
        public double StrokeAlpha
        {
            get { return this._cosDictionary.DeployNode("/CA", 1.0); }
            set
            {
                // -1 is checked before clamping on purpose. Otherwise the lower clamp would turn
                // it into 0 and the entry could not be cleared. Clearing it assigns null to /CA.
                if (value == -1)
                {
                    this._cosDictionary[PdfNames.CA] = null;
                    return;
                }
                // Other values are clamped to the range 0 to 1, so -0.3 is stored as 0 and 1.5 is
                // stored as 1.
                if (value < 0)
                {
                    value = 0;
                }
                if (value > 1)
                {
                    value = 1;
                }
                this._cosDictionary[PdfNames.CA] = new PdfCosNumber(value);
            }
        }

        /// <summary>
        /// Gets or sets a non-stroking alpha constant.
        /// </summary>
        public double FillAlpha
        {
            get { return this._cosDictionary.DeployNode("/ca", 1.0); }
            set
            {
                // Same rule as StrokeAlpha, applied to the lower-case /ca entry. -1 assigns null,
                // other values are clamped to the range 0 to 1, and the getter's fallback is 1.0.
                if (value == -1)
                {
                    this._cosDictionary[PdfNames.ca] = null;
                    return;
                }
                if (value < 0)
                {
                    value = 0;
                }
                if (value > 1)
                {
                    value = 1;
                }
                this._cosDictionary[PdfNames.ca] = new PdfCosNumber(value);
            }
        }
    }
}
