using System;
using System.Collections.Generic;
using Android.Graphics;
using Android.Text;
using Android.Views;
using Client.Core.ViewModels;

namespace MiroLor.UI.Controls.FormView
{
    /// <summary>
    /// One field drawn on a MegaView: its position and value view models, its box in page pixels
    /// (l, t, r, b at the page's render size), the paints, text layout and pictures its
    /// MegaViewHelper prepared, and whether it is shown.
    /// </summary>
    public class DrawPosition
    {
        public DrawPosition(int id, FieldPositionViewModel position, FieldValueViewModel value)
        {
            Id = id;
            this.position = position;
            this.value = value;
        }

        /// <summary>
        /// The id of the field on its MegaView; pictures returned from other screens find their
        /// field by it.
        /// </summary>
        public int Id { get; }

        public FieldPositionViewModel position;
        public FieldValueViewModel value;

        public float l;
        public float t;
        public float r;
        public float b;
        public float w => r - l;
        public float h => b - t;

        public Paint fgPaint;
        public Paint bgPaint;
        public Color bgColor;

        public StaticLayout textLayout;
        public float verticalTextOffset;

        public Bitmap[] Images;
        public RectF[] ImageDst;

        /// <summary>
        /// Line segments of a drawn signature, in unscaled form coordinates.
        /// </summary>
        public List<Tuple<PointF, PointF>> sigPoints;

        public ViewStates Visibility = ViewStates.Visible;

        /// <summary>
        /// Sets the box from the position's scaled place on the page and the ratio of the page's
        /// render width to its scaled width.
        /// </summary>
        public void SetBounds(float formScaleRatio)
        {
            l = position.ScaledX * formScaleRatio;
            t = position.ScaledY * formScaleRatio;
            r = l + position.ScaledW * formScaleRatio;
            b = t + position.ScaledH * formScaleRatio;
        }

        public bool Contains(float x, float y)
        {
            return x >= l && x <= r && y >= t && y <= b;
        }

        public void DisposeAllImages()
        {
            var images = Images;
            Images = null;
            ImageDst = null;
            if (images == null)
                return;
            foreach (var image in images)
            {
                image?.Recycle();
            }
        }
    }
}
