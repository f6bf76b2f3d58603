/*
 * A TextPaint that also carries a textBounds rectangle, which stays null until a caller assigns
 * it.
 */
using Android.Graphics;
using Android.Text;

namespace MiroLor.UI.Controls.FormView
{        
	public class GFTextPaint : TextPaint
	{
		public Rect textBounds;	

		public GFTextPaint () : base ()
		{
		}

		public GFTextPaint (Paint p) : base ()
		{
		}

		public GFTextPaint (PaintFlags flags) : base ()
		{
		}

	}
}
