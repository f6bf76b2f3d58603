using Android.Graphics;


namespace MiroLor.UI.Controls.FormView
{
    /// <summary>
    /// Draws multi-line text from the top, shifted by its precomputed offset.
    /// </summary>
    public static class TextAreaMegaViewHelper
    {
        public static void Draw(MegaView mv, DrawPosition dp, Canvas c)
        {
            BaseMegaViewHelper.Draw(mv, dp, c);

            if (dp.textLayout != null)
            {
                //Important: this needs to happen AFTER all other drawing, 
                // as drawing time calculations is sensitive
                c.Translate(0, dp.verticalTextOffset);

                dp.textLayout.Draw(c);
                
                c.Translate(0, -dp.verticalTextOffset);
            }
        }
    }
}
