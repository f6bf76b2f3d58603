/*
 * Works out how many template tiles of a given width fit across the current screen, and caches one
 * count for portrait and one for landscape.
 */
using Android.Content.Res;
using Android.Util;

namespace MiroLor.UI.Helpers
{
    public static class TemplateGridHelper
    {
        static int NumColumns_Portrait;
        static int NumColumns_Landscape;
        static int templateWidth;

        public static int GetNumColumns(int templateWidth, int margin)
        {
            if (GFApp.CurrentActivity.Resources.Configuration.Orientation == Orientation.Portrait)
            {
                // Later calls for the same orientation reuse the first count computed, whatever
                // widths they pass. A result of 0 is not cached and is computed again.
                if (NumColumns_Portrait == 0)
                {
                    NumColumns_Portrait = CalculateNumColumns(templateWidth, margin);
                }
                return NumColumns_Portrait;
            }
            else
            {
                if (NumColumns_Landscape == 0)
                {
                    NumColumns_Landscape = CalculateNumColumns(templateWidth, margin);
                }
                return NumColumns_Landscape;
            }
        }

        static int CalculateNumColumns(int templateWidth, int margin)
        {
            var devWidth = GetDeviceWidth();
            // Rounds up only when the fraction exceeds 0.85. With 300-pixel tiles and 20-pixel
            // margins, a 1320-pixel screen gives 1320 / 340, about 3.88, which becomes 4. A
            // 1080-pixel screen gives about 3.18, which is truncated to 3.
            var columns = (decimal)devWidth / (templateWidth + (2 * margin));

            //Padding
            if (columns - (int)columns > 0.85M)
            {
                columns++;
            }

            return (int)(columns);
        }

        public static int GetDeviceWidth()
        {
            var metrics = new DisplayMetrics();
            GFApp.CurrentActivity.WindowManager.DefaultDisplay.GetMetrics(metrics);
            return metrics.WidthPixels;
        }
    }
}
