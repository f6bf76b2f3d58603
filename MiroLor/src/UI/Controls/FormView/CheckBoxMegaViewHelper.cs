/*
 * Draws a checkbox field. The base helper paints the common parts, and when the position reports
 * checked, a mark in the position's display style is drawn over them with fgPaint.
 * PositionUpdateHandler rebuilds that paint from the position's color and the form scale, so it
 * must run before Draw has a paint to use. A click passes null to the position's SetChecked and
 * leaves the new state to the position model.
 */
using System;

using System.ComponentModel;

using System.Threading.Tasks;


using Android.Graphics;


using Client.Core.BusinessLayer;
using Client.Core.ServiceAccessLayer;
using Client.Core.Helpers;
using Client.Core.ViewModels.ControlFieldValues;


using Client.Core.ViewModels;
using DrabeRia.Common.Contracts.Shared.Types;
using MiroLor.UI.Helpers;


namespace MiroLor.UI.Controls.FormView
{
	public static class CheckBoxMegaViewHelper
	{
	    public static void Draw(MegaView mv, DrawPosition dp, Canvas c)
	    {
	        BaseMegaViewHelper.Draw(mv, dp, c);
	        
	        if (dp.position.IsChecked())
	        {
	            c.Save();
	            var x = 0;
	            var y = 0;
	            var width2 = (int)dp.w;
	            var height2 = (int)dp.h;
	            
	            
	            // Padding values replace the full draw box. They are in form units scaled by
	            // FormScaleRatio, e.g. W 20 at ratio 1.5 gives width2 30.
	            if (dp.position.PaddingValues != null)
	            {
	                x = (int)(dp.position.PaddingValues.X * mv.FormScaleRatio);
	                y = (int)(dp.position.PaddingValues.Y * mv.FormScaleRatio);
	                width2 = (int)(dp.position.PaddingValues.W * mv.FormScaleRatio);
	                height2 = (int)(dp.position.PaddingValues.H * mv.FormScaleRatio);
	            }
	            
	            // A null DisplayType falls back to CHECKMARK; values not listed reach the default
	            // branch and draw an X.
	            switch ((DisplayType) (dp.position.DisplayType ?? (int)DisplayType.CHECKMARK))
	            {
	                case DisplayType.CHECKMARK:
	                    // The checkmark is two lines, from 4/7 down the left edge to the bottom at
	                    // 3/7 width, then up to the right edge at 1/6 height; in a 70×70 box it
	                    // runs from (0, 40) through (30, 70) to (70, 11.67).
	                    c.DrawLine (x, y + height2/7f*4f, x + width2/7f*3f, y + height2, dp.fgPaint);
	                    c.DrawLine (x + width2 / 7f * 3f, y + height2, x + width2, y + height2 / 6f, dp.fgPaint);
	                    break;
	                case DisplayType.O:
	                    // The circle is centred in the box with a radius of half the shorter side
	                    // less 2. Integer division applies, so a 21-wide box gives radius 8.
	                    c.DrawCircle (x + width2/2, y + height2/2, Math.Min(width2, height2)/2-2, dp.fgPaint);
	                    break;
	                case DisplayType.OVAL:
	                    // Inset by 2 on every side.
	                    c.DrawOval(new RectF(x + 2, y + 2, x + width2 - 2, y + height2 - 2), dp.fgPaint);
	                    break;
	                case DisplayType.X:
	                default:
	                    c.DrawLine (x, y, x + width2, y + height2, dp.fgPaint);
	                    c.DrawLine (x + width2, y, x, y + height2, dp.fgPaint);
	                    break;
	                case DisplayType.CHECKMARK_OVAL:
	                    c.DrawOval(new RectF(x + 2, y + 2, x + width2 - 2, y + height2 - 2), dp.fgPaint);
	                    break;
	            }

	            c.Restore();
	        }
	    }
	    
	    public static async Task<bool> PositionUpdateHandler(System.WeakReference<MegaView> megaView, FieldPositionViewModel position, DrawPosition dp, PropertyChangedEventArgs e)
        {
            await BaseMegaViewHelper.PositionUpdateHandler(megaView, position, dp, e);
            MegaView mv = null;
            // If the view is gone, the old paint is kept and the handler still returns true.
            if (megaView.TryGetTarget(out mv))
            {
                dp.fgPaint = new Paint();
                // Stroke width follows the form scale, e.g. 3 at ratio 1.5.
                dp.fgPaint.StrokeWidth = 2 * mv.FormScaleRatio;
                dp.fgPaint.SetStyle(Paint.Style.Stroke);
                dp.fgPaint.Color = ColorHelper.HexStringToColor(dp.position.Color, 255);

                // CHECKMARK_OVAL switches the paint to fill, so its oval is solid instead of
                // outlined.
                if ((DisplayType) (dp.position.DisplayType ?? (int)DisplayType.CHECKMARK) == DisplayType.CHECKMARK_OVAL)
                {
                    dp.fgPaint.SetStyle(Paint.Style.Fill);
                }
            }

            return true;
        }

        public static async Task<bool> ValueUpdateHandler(System.WeakReference<MegaView> megaView, FieldValueViewModel value, DrawPosition dp, PropertyChangedEventArgs e)
        {
            return await BaseMegaViewHelper.ValueUpdateHandler(megaView, value, dp, e);
        }
        
	    public static void Click(MegaView megaView, DrawPosition dp)
	    {
	        dp.position.SetChecked(null);
	    }
	}
}
