/*
 * Fixed debug drawing colors, including the grid color used by
 * CorePdfGeneratorPage.DrawBackgroundGrid.
 */
using DrabeRia.Common.PdfGenerator.Core.Utilities;

namespace DrabeRia.Common.PdfGenerator.Core
{
    public class Constants
    {
        public static readonly RgbaColor COLOR_DEBUG_DARK = ColorUtils.HexToRGBA("#0000FF");
        public static readonly RgbaColor COLOR_DEBUG_LIGHT = ColorUtils.HexToRGBA("#88FF88");
        public static readonly RgbaColor COLOR_DEBUG_GRID = ColorUtils.HexToRGBA("#cccccc");
    }
}
