/*
 * Supplies a set of named spot colours, each as a static property that builds a fresh
 * PdfPantoneColor on every read. Each getter creates an exponential function and fills its C1
 * array with four output values. It makes that function the tint transform of a new separation
 * colour space, with the Colorant string naming the ink. It then passes the space to the internal
 * constructor, which hands it to the PdfSeparationColor base. The getters share no state, so the
 * order of calls does not matter, and changing one entry's values affects no other.
 */
namespace Mivoza.Pdf.Graphics
{
    /// <summary>
    /// Represents Pantone color.
    /// </summary>
    public partial class PdfPantoneColor : PdfSeparationColor
    {
        /// <summary>
        /// Each named colour below is built on its own separation colour space.
        /// </summary>
        internal PdfPantoneColor(PdfSeparationColorSpace colorSpace)
            : base(colorSpace)
        {
        }

        #region Properties

        /// <summary>
        /// Gets color value for PANTONE 802 C.
        /// </summary>
        public static PdfPantoneColor PANTONE802
        {
            // Runs on every read: nothing is cached, so two reads of PANTONE802 give two separate
            // colour, colour space and function objects.
            get
            {
                // The exponential function is the tint transform. In a PDF type 2 function the
                // output is C0 + x^N × (C1 − C0), so at tint x = 1 it equals C1 whatever C0 and N
                // are.
                Mivoza.Pdf.PdfFunctions.PdfExponentialFunction func = new Mivoza.Pdf.PdfFunctions.PdfExponentialFunction(true);
                // Four entries mean the function yields four output values; at full tint this
                // colour maps to 0.35, 0, 0.6, 0. Entries with an f suffix are float literals
                // widened to double, so 0.35f holds the nearest float to 0.35 rather than the
                // nearest double.
                func.C1 = new double[] { 0.35f, 0, 0.6f, 0 };
                // The object initializer sets Colorant and TintTransform after the parameterless
                // constructor runs and before the space reaches the PdfPantoneColor constructor.
                // In PDF, Colorant is the ink name a consumer matches against its own inks; when
                // it has no such ink it renders the tint through the transform instead.
                PdfPantoneColor color = new PdfPantoneColor(new PdfSeparationColorSpace() { Colorant = "PANTONE 802 C", TintTransform = func });
                // Nothing else keeps a reference to the new colour, so each caller owns the
                // instance it receives.
                return color;
            }
        }

        /// <summary>
        /// Gets color value for PANTONE 803 C.
        /// </summary>
        public static PdfPantoneColor PANTONE803
        {
            get
            {
                Mivoza.Pdf.PdfFunctions.PdfExponentialFunction func = new Mivoza.Pdf.PdfFunctions.PdfExponentialFunction(true);
                // Full tint maps to 0, 0, 0.7, 0: only the third output is non-zero.
                func.C1 = new double[] { 0, 0, 0.7f, 0 };
                // The Colorant string must carry this property's colour number; a getter copied
                // without changing it would name the wrong ink while using new values.
                PdfPantoneColor color = new PdfPantoneColor(new PdfSeparationColorSpace() { Colorant = "PANTONE 803 C", TintTransform = func });
                return color;
            }
        }

        /// <summary>
        /// Gets color value for PANTONE 804 C.
        /// </summary>
        public static PdfPantoneColor PANTONE804
        {
            get
            {
                Mivoza.Pdf.PdfFunctions.PdfExponentialFunction func = new Mivoza.Pdf.PdfFunctions.PdfExponentialFunction(true);
                // Full tint gives 0, 0.2, 0.35, 0, with the first and fourth outputs at zero.
                func.C1 = new double[] { 0, 0.2f, 0.35f, 0 };
                PdfPantoneColor color = new PdfPantoneColor(new PdfSeparationColorSpace() { Colorant = "PANTONE 804 C", TintTransform = func });
                return color;
            }
        }

        /// <summary>
        /// Gets color value for PANTONE 805 C.
        /// </summary>
        public static PdfPantoneColor PANTONE805
        {
            get
            {
                Mivoza.Pdf.PdfFunctions.PdfExponentialFunction func = new Mivoza.Pdf.PdfFunctions.PdfExponentialFunction(true);
                // 0.25 has no f suffix, so it is a double literal while 0.4f beside it is a float
                // widened to double; both land in the same double array. Full tint gives 0, 0.4,
                // 0.25, 0.
                func.C1 = new double[] { 0, 0.4f, 0.25, 0 };
                PdfPantoneColor color = new PdfPantoneColor(new PdfSeparationColorSpace() { Colorant = "PANTONE 805 C", TintTransform = func });
                return color;
            }
        }

        /// <summary>
        /// Gets color value for PANTONE 806 C.
        /// </summary>
        public static PdfPantoneColor PANTONE806
        {
            get
            {
                Mivoza.Pdf.PdfFunctions.PdfExponentialFunction func = new Mivoza.Pdf.PdfFunctions.PdfExponentialFunction(true);
                // Only the second output is set, so full tint gives 0, 0.5, 0, 0; 0.5 is exact in
                // both float and double, so its spelling makes no difference.
                func.C1 = new double[] { 0, 0.5, 0, 0 };
                PdfPantoneColor color = new PdfPantoneColor(new PdfSeparationColorSpace() { Colorant = "PANTONE 806 C", TintTransform = func });
                return color;
            }
        }

        /// <summary>
        /// Gets color value for PANTONE 807 C.
        /// </summary>
        public static PdfPantoneColor PANTONE807
        {
            get
            {
                Mivoza.Pdf.PdfFunctions.PdfExponentialFunction func = new Mivoza.Pdf.PdfFunctions.PdfExponentialFunction(true);
                // Mixes float and double spellings; full tint yields about 0.15, 0.75, 0, 0.
                func.C1 = new double[] { 0.15f, 0.75, 0, 0 };
                PdfPantoneColor color = new PdfPantoneColor(new PdfSeparationColorSpace() { Colorant = "PANTONE 807 C", TintTransform = func });
                return color;
            }
        }

        /// <summary>
        /// Gets color value for PANTONE 808 C.
        /// </summary>
        public static PdfPantoneColor PANTONE808
        {
            get
            {
                Mivoza.Pdf.PdfFunctions.PdfExponentialFunction func = new Mivoza.Pdf.PdfFunctions.PdfExponentialFunction(true);
                // Full tint gives approximately 0.8, 0, 0.4, 0, since both non-zero entries are
                // floats.
                func.C1 = new double[] { 0.8f, 0, 0.4f, 0 };
                PdfPantoneColor color = new PdfPantoneColor(new PdfSeparationColorSpace() { Colorant = "PANTONE 808 C", TintTransform = func });
                return color;
            }
        }

        /// <summary>
        /// Gets color value for PANTONE 809 C.
        /// </summary>
        public static PdfPantoneColor PANTONE809
        {
            get
            {
                Mivoza.Pdf.PdfFunctions.PdfExponentialFunction func = new Mivoza.Pdf.PdfFunctions.PdfExponentialFunction(true);
                // The third output reaches 1 at full tint, giving 0.10, 0, 1, 0; 0.10f is the same
                // float as 0.1f.
                func.C1 = new double[] { 0.10f, 0, 1, 0 };
                PdfPantoneColor color = new PdfPantoneColor(new PdfSeparationColorSpace() { Colorant = "PANTONE 809 C", TintTransform = func });
                return color;
            }
        }

        /// <summary>
        /// Gets color value for PANTONE 810 C.
        /// </summary>
        public static PdfPantoneColor PANTONE810
        {
            get
            {
                Mivoza.Pdf.PdfFunctions.PdfExponentialFunction func = new Mivoza.Pdf.PdfFunctions.PdfExponentialFunction(true);
                // Full tint gives 0, 0.1, 0.35, 0.
                func.C1 = new double[] { 0, 0.1f, 0.35f, 0 };
                PdfPantoneColor color = new PdfPantoneColor(new PdfSeparationColorSpace() { Colorant = "PANTONE 810 C", TintTransform = func });
                return color;
            }
        }

        /// <summary>
        /// Gets color value for PANTONE 811 C.
        /// </summary>
        public static PdfPantoneColor PANTONE811
        {
            get
            {
                Mivoza.Pdf.PdfFunctions.PdfExponentialFunction func = new Mivoza.Pdf.PdfFunctions.PdfExponentialFunction(true);
                // Both non-zero entries are double literals, so full tint gives exactly 0, 0.25,
                // 0.25, 0.
                func.C1 = new double[] { 0, 0.25, 0.25, 0 };
                PdfPantoneColor color = new PdfPantoneColor(new PdfSeparationColorSpace() { Colorant = "PANTONE 811 C", TintTransform = func });
                return color;
            }
        }

        /// <summary>
        /// Gets color value for PANTONE 812 C.
        /// </summary>
        public static PdfPantoneColor PANTONE812
        {
            get
            {
                Mivoza.Pdf.PdfFunctions.PdfExponentialFunction func = new Mivoza.Pdf.PdfFunctions.PdfExponentialFunction(true);
                // Full tint gives 0, 0.5, 0.15, 0.
                func.C1 = new double[] { 0, 0.5, 0.15f, 0 };
                PdfPantoneColor color = new PdfPantoneColor(new PdfSeparationColorSpace() { Colorant = "PANTONE 812 C", TintTransform = func });
                return color;
            }
        }

        /// <summary>
        /// Gets color value for PANTONE 813 C.
        /// </summary>
        public static PdfPantoneColor PANTONE813
        {
            get
            {
                Mivoza.Pdf.PdfFunctions.PdfExponentialFunction func = new Mivoza.Pdf.PdfFunctions.PdfExponentialFunction(true);
                // Only the second output is set, as in PANTONE806, but at 0.7 instead of 0.5.
                func.C1 = new double[] { 0, 0.7f, 0, 0 };
                PdfPantoneColor color = new PdfPantoneColor(new PdfSeparationColorSpace() { Colorant = "PANTONE 813 C", TintTransform = func });
                return color;
            }
        }

        /// <summary>
        /// Gets color value for PANTONE 814 C.
        /// </summary>
        public static PdfPantoneColor PANTONE814
        {
            get
            {
                Mivoza.Pdf.PdfFunctions.PdfExponentialFunction func = new Mivoza.Pdf.PdfFunctions.PdfExponentialFunction(true);
                // The first two outputs are non-zero at full tint: 0.55, 0.6, 0, 0.
                func.C1 = new double[] { 0.55f, 0.6f, 0, 0 };
                PdfPantoneColor color = new PdfPantoneColor(new PdfSeparationColorSpace() { Colorant = "PANTONE 814 C", TintTransform = func });
                return color;
            }
        }

        /// <summary>
        /// Gets color value for PANTONE 871 C.
        /// </summary>
        public static PdfPantoneColor PANTONE871
        {
            get
            {
                Mivoza.Pdf.PdfFunctions.PdfExponentialFunction func = new Mivoza.Pdf.PdfFunctions.PdfExponentialFunction(true);
                // Unlike the entries above, the fourth output is non-zero here; full tint gives
                // 0.2, 0.25, 0.6, 0.25.
                func.C1 = new double[] { 0.2f, 0.25, 0.6f, 0.25 };
                PdfPantoneColor color = new PdfPantoneColor(new PdfSeparationColorSpace() { Colorant = "PANTONE 871 C", TintTransform = func });
                return color;
            }
        }

        /// <summary>
        /// Gets color value for PANTONE 872 C.
        /// </summary>
        public static PdfPantoneColor PANTONE872
        {
            get
            {
                Mivoza.Pdf.PdfFunctions.PdfExponentialFunction func = new Mivoza.Pdf.PdfFunctions.PdfExponentialFunction(true);
                // All four entries are float literals; full tint gives about 0.2, 0.3, 0.7, 0.15.
                func.C1 = new double[] { 0.2f, 0.3f, 0.7f, 0.15f };
                PdfPantoneColor color = new PdfPantoneColor(new PdfSeparationColorSpace() { Colorant = "PANTONE 872 C", TintTransform = func });
                return color;
            }
        }

        /// <summary>
        /// Gets color value for PANTONE 873 C.
        /// </summary>
        public static PdfPantoneColor PANTONE873
        {
            get
            {
                Mivoza.Pdf.PdfFunctions.PdfExponentialFunction func = new Mivoza.Pdf.PdfFunctions.PdfExponentialFunction(true);
                // Full tint gives 0.3, 0.3, 0.6, 0.1.
                func.C1 = new double[] { 0.3f, 0.3f, 0.6f, 0.1f };
                PdfPantoneColor color = new PdfPantoneColor(new PdfSeparationColorSpace() { Colorant = "PANTONE 873 C", TintTransform = func });
                return color;
            }
        }

        /// <summary>
        /// Gets color value for PANTONE 874 C.
        /// </summary>
        public static PdfPantoneColor PANTONE874
        {
            get
            {
                Mivoza.Pdf.PdfFunctions.PdfExponentialFunction func = new Mivoza.Pdf.PdfFunctions.PdfExponentialFunction(true);
                // 0.5 is a double literal between floats; full tint gives 0, 0.2, 0.5, 0.3.
                func.C1 = new double[] { 0, 0.2f, 0.5, 0.3f };
                PdfPantoneColor color = new PdfPantoneColor(new PdfSeparationColorSpace() { Colorant = "PANTONE 874 C", TintTransform = func });
                return color;
            }
        }

        /// <summary>
        /// Gets color value for PANTONE 875 C.
        /// </summary>
        public static PdfPantoneColor PANTONE875
        {
            get
            {
                Mivoza.Pdf.PdfFunctions.PdfExponentialFunction func = new Mivoza.Pdf.PdfFunctions.PdfExponentialFunction(true);
                // The fourth entry is zero again: full tint gives 0.3, 0.4, 0.7, 0.
                func.C1 = new double[] { 0.3f, 0.4f, 0.7f, 0 };
                PdfPantoneColor color = new PdfPantoneColor(new PdfSeparationColorSpace() { Colorant = "PANTONE 875 C", TintTransform = func });
                return color;
            }
        }

        /// <summary>
        /// Gets color value for PANTONE 876 C.
        /// </summary>
        public static PdfPantoneColor PANTONE876
        {
            get
            {
                Mivoza.Pdf.PdfFunctions.PdfExponentialFunction func = new Mivoza.Pdf.PdfFunctions.PdfExponentialFunction(true);
                // Full tint gives 0.3, 0.5, 0.85, 0.
                func.C1 = new double[] { 0.3f, 0.5, 0.85f, 0 };
                PdfPantoneColor color = new PdfPantoneColor(new PdfSeparationColorSpace() { Colorant = "PANTONE 876 C", TintTransform = func });
                return color;
            }
        }

        /// <summary>
        /// Gets color value for PANTONE 877 C.
        /// </summary>
        public static PdfPantoneColor PANTONE877
        {
            get
            {
                Mivoza.Pdf.PdfFunctions.PdfExponentialFunction func = new Mivoza.Pdf.PdfFunctions.PdfExponentialFunction(true);
                // Only the fourth output is set, so full tint gives 0, 0, 0, 0.4 and the other
                // three stay at zero.
                func.C1 = new double[] { 0, 0, 0, 0.4f };
                PdfPantoneColor color = new PdfPantoneColor(new PdfSeparationColorSpace() { Colorant = "PANTONE 877 C", TintTransform = func });
                return color;
            }
        }

        /// <summary>
        /// Gets color value for PANTONE 8003 C.
        /// </summary>
        public static PdfPantoneColor PANTONE8003
        {
            get
            {
                Mivoza.Pdf.PdfFunctions.PdfExponentialFunction func = new Mivoza.Pdf.PdfFunctions.PdfExponentialFunction(true);
                // 0.30f and 0.20f are the same floats as 0.3f and 0.2f; the trailing zero changes
                // nothing. Full tint gives 0.3, 0.25, 0.4, 0.2.
                func.C1 = new double[] { 0.30f, 0.25, 0.4f, 0.20f };
                PdfPantoneColor color = new PdfPantoneColor(new PdfSeparationColorSpace() { Colorant = "PANTONE 8003 C", TintTransform = func });
                return color;
            }
        }

        /// <summary>
        /// Gets color value for PANTONE 8021 C.
        /// </summary>
        public static PdfPantoneColor PANTONE8021
        {
            get
            {
                Mivoza.Pdf.PdfFunctions.PdfExponentialFunction func = new Mivoza.Pdf.PdfFunctions.PdfExponentialFunction(true);
                // Full tint gives 0, 0.2, 0.3, 0.25.
                func.C1 = new double[] { 0, 0.20f, 0.30f, 0.25 };
                PdfPantoneColor color = new PdfPantoneColor(new PdfSeparationColorSpace() { Colorant = "PANTONE 8021 C", TintTransform = func });
                return color;
            }
        }

        /// <summary>
        /// Gets color value for PANTONE 8062 C.
        /// </summary>
        public static PdfPantoneColor PANTONE8062
        {
            get
            {
                Mivoza.Pdf.PdfFunctions.PdfExponentialFunction func = new Mivoza.Pdf.PdfFunctions.PdfExponentialFunction(true);
                // Full tint gives 0.05, 0.35, 0.15, 0.25.
                func.C1 = new double[] { 0.05f, 0.35f, 0.15f, 0.25 };
                PdfPantoneColor color = new PdfPantoneColor(new PdfSeparationColorSpace() { Colorant = "PANTONE 8062 C", TintTransform = func });
                return color;
            }
        }

        /// <summary>
        /// Gets color value for PANTONE 8100 C.
        /// </summary>
        public static PdfPantoneColor PANTONE8100
        {
            get
            {
                Mivoza.Pdf.PdfFunctions.PdfExponentialFunction func = new Mivoza.Pdf.PdfFunctions.PdfExponentialFunction(true);
                // All four entries are floats; full tint gives about 0.1, 0.15, 0.05, 0.2.
                func.C1 = new double[] { 0.1f, 0.15f, 0.05f, 0.20f };
                PdfPantoneColor color = new PdfPantoneColor(new PdfSeparationColorSpace() { Colorant = "PANTONE 8100 C", TintTransform = func });
                return color;
            }
        }

        /// <summary>
        /// Gets color value for PANTONE 8201 C.
        /// </summary>
        public static PdfPantoneColor PANTONE8201
        {
            get
            {
                Mivoza.Pdf.PdfFunctions.PdfExponentialFunction func = new Mivoza.Pdf.PdfFunctions.PdfExponentialFunction(true);
                // Both non-zero entries are the double 0.25, so full tint gives exactly 0.25, 0,
                // 0, 0.25.
                func.C1 = new double[] { 0.25, 0, 0, 0.25 };
                PdfPantoneColor color = new PdfPantoneColor(new PdfSeparationColorSpace() { Colorant = "PANTONE 8201 C", TintTransform = func });
                return color;
            }
        }

        /// <summary>
        /// Gets color value for PANTONE 8281 C.
        /// </summary>
        public static PdfPantoneColor PANTONE8281
        {
            get
            {
                Mivoza.Pdf.PdfFunctions.PdfExponentialFunction func = new Mivoza.Pdf.PdfFunctions.PdfExponentialFunction(true);
                // Full tint gives 0.35, 0, 0.2, 0.25.
                func.C1 = new double[] { 0.35f, 0, 0.2f, 0.25 };
                PdfPantoneColor color = new PdfPantoneColor(new PdfSeparationColorSpace() { Colorant = "PANTONE 8281 C", TintTransform = func });
                return color;
            }
        }

        /// <summary>
        /// Gets color value for PANTONE 8321 C.
        /// </summary>
        public static PdfPantoneColor PANTONE8321
        {
            get
            {
                Mivoza.Pdf.PdfFunctions.PdfExponentialFunction func = new Mivoza.Pdf.PdfFunctions.PdfExponentialFunction(true);
                // Full tint gives 0.2, 0, 0.3, 0.25.
                func.C1 = new double[] { 0.2f, 0, 0.30f, 0.25 };
                PdfPantoneColor color = new PdfPantoneColor(new PdfSeparationColorSpace() { Colorant = "PANTONE 8321 C", TintTransform = func });
                return color;
            }
        }

        #endregion
    }
}
