/*
 * Records a finger-drawn signature as a list of line segments, paints them into an offscreen
 * bitmap and turns them into text. SignatureView is the Android surface. Its size and data
 * properties must be set first; Initialize then copies them into the private Signature helper and
 * registers the touch and surface callbacks. After that, SurfaceChanged loads saved points,
 * OnTouch feeds motion events into the helper while Editable is true, and OnDraw paints the
 * background, the optional help line and the stroke bitmap. The helper keeps points in control
 * pixels and converts them to field units for storage. Until UpdateSize has supplied a positive
 * size, TransformPoints leaves the points unscaled.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Views;
using Bitmap = Android.Graphics.Bitmap;
using Paint = Android.Graphics.Paint;
using Rect = Android.Graphics.Rect;
using PointF = Android.Graphics.PointF;
using Environment = System.Environment;
using Path = Android.Graphics.Path;

namespace MiroLor.UI.Controls.Signature
{
    /// <summary>
    /// The signature view.
    /// </summary>
    public class SignatureView : SurfaceView, View.IOnTouchListener, ISurfaceHolderCallback
    {
        /// <summary>
        /// The signature points data.
        /// </summary>
        /// <value>The points data.</value>
        public string PointsData { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="MiroLor.UI.Controls.Signature.SignatureView"/> is
        /// editable.
        /// </summary>
        /// <value><c>true</c> if editable; otherwise, <c>false</c>.</value>
        public bool Editable { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="MiroLor.UI.Controls.Signature.SignatureView"/> show help line.
        /// </summary>
        /// <value><c>true</c> if show help line; otherwise, <c>false</c>.</value>
        public bool ShowHelpLine { get; set; }
        /// <summary>
        /// Gets or sets the background source.
        /// </summary>
        /// <value>The background source.</value>
        public Bitmap BackgroundSource { get; set; }
        /// <summary>
        /// Gets or sets the original width.
        /// </summary>
        /// <value>The width.</value>
        public int WidthExtra { get; set; }
        /// <summary>
        /// Gets or sets the original height.
        /// </summary>
        /// <value>The height.</value>
        public int HeightExtra { get; set; }
        /// <summary>
        /// Gets or sets the height of the field.
        /// </summary>
        /// <value>The height of the field.</value>
        public int FieldHeight { get; set; }
        /// <summary>
        /// Gets or sets the width of the field.
        /// </summary>
        /// <value>The width of the field.</value>
        public int FieldWidth { get; set; }

        /// <summary>
        /// Owned by this view and disposed with it. Dispose sets it to null, and only
        /// SurfaceChanged checks for that.
        /// </summary>
        private Signature _signature = new Signature();

        /// <summary>
        /// Initializes a new instance of the <see cref="MiroLor.UI.Controls.Signature.SignatureView"/> class.
        /// </summary>
        /// <param name="context">The context.</param>
        public SignatureView(Context context) : base(context)
        {
            // SurfaceView skips OnDraw by default. Clearing the will-not-draw flag lets Invalidate
            // lead to OnDraw.
            SetWillNotDraw(false);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MiroLor.UI.Controls.Signature.SignatureView"/> class.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="attrs">Attributes.</param>
        public SignatureView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            // Same as the single-argument constructor, for views inflated from layout attributes.
            SetWillNotDraw(false);
        }

        /// <summary>
        /// Initialize this instance.
        /// </summary>
        public void Initialize()
        {
            // The values are copied once, so later changes to these properties do not reach the
            // helper. PointsData is the exception, because SurfaceChanged reads it from the view
            // again.
            _signature.OriginalHeight = HeightExtra;
            _signature.OriginalWidth = WidthExtra;
            _signature.FieldWidth = FieldWidth;
            _signature.FieldHeight = FieldHeight;

            _signature.PointsData = PointsData;
            // Creates the Paint that DrawLine and DrawHelpLine draw with, so it must run before
            // any stroke is drawn.
            _signature.Initialize();

            SetOnTouchListener(this);
            // Registering the surface callback makes SurfaceChanged load PointsData once the
            // surface has a size.
            Holder.AddCallback(this);
        }

        /// <summary>
        /// Clear this instance.
        /// </summary>
        public void Clear()
        {
            // Nulling PointsData as well stops a later SurfaceChanged from reloading the old
            // signature into the now-empty helper.
            PointsData = null;
            _signature.Clear();
            Invalidate();
        }

        /// <summary>
        /// Releases all resources used by the <see cref="MiroLor.UI.Controls.Signature.SignatureView"/> object.
        /// </summary>
        /// <param name="disposing">If set to <c>true</c> disposing.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_signature != null)
                {
                    _signature.Dispose();
                    _signature = null;
                }
            }

            base.Dispose(disposing);
        }

        private void InternalClear(Canvas canvas)
        {
            // If a background bitmap is set, it is stretched over the whole view, full bitmap into
            // the full view rectangle, so its aspect ratio is not kept. Otherwise the view is
            // filled with white.
            if(BackgroundSource != null)
            {
                var src = new Rect(0, 0, BackgroundSource.Width, BackgroundSource.Height);
                var dst = new Rect(0, 0, Width, Height);
                canvas.DrawBitmap(BackgroundSource, src, dst, null);
                return;
            }
            canvas.DrawColor(Color.White);
        }

        /// <summary>
        /// Update the size of control.
        /// </summary>
        /// <param name="newWidth">New width.</param>
        /// <param name="newHeight">New height.</param>
        public void UpdateSize(float newWidth, float newHeight, string orientation)
        {
            // Rescales the stored points before the layout size changes. For example, with
            // FieldWidth 300, a point at x=600 in a 600-wide control becomes x=300 in field units,
            // then x=400 in a new 800-wide control.
            _signature.SizeChanged(newWidth, newHeight, orientation);
            // LayoutParameters must already exist. Convert.ToInt32 rounds to the nearest integer,
            // sending halves to the even number, so 200.5 becomes 200.
            LayoutParameters.Width = Convert.ToInt32(newWidth);
            LayoutParameters.Height = Convert.ToInt32(newHeight);
        }

        private void DrawHelpLine(Canvas canvas)
        {
            var width = canvas.Width;
            var height = canvas.Height;
            // Integer division puts the baseline a quarter of the height above the bottom. On a
            // 200-pixel canvas, helpLineY is 50 and the line runs across the full width at y=150.
            var helpLineY = height / 4;
            canvas.Save();

            var path = new Path();
            path.MoveTo(0, height - helpLineY);
            path.LineTo(width, height - helpLineY);

            // add the Cross
            path.MoveTo(2, height - helpLineY - 5);
            // The two diagonals fill a 10-by-15 box at the left edge that ends 5 pixels above the
            // baseline. With the baseline at y=150, they span x=2 to 12 and y=130 to 145.
            path.LineTo(12, height - helpLineY - 20);
            path.MoveTo(2, height - helpLineY - 20);
            path.LineTo(12, height - helpLineY - 5);

            // The help line uses the signature's Paint, so it has the same 3-pixel round stroke as
            // the signature.
            canvas.DrawPath(path, _signature.Paint);
            canvas.Restore();
        }

        /// <summary>
        /// Get signature data.
        /// </summary>
        /// <returns>The signature data.</returns>
        public string GetSignatureData()
        {
            // ToString converts points to field coordinates for the data and then scales them back
            // to the control size.
            return _signature.ToString();
        }

        protected override void OnDraw(Canvas canvas)
        {
            if (canvas == null) return;
            // Order matters. InternalClear covers the whole canvas, so it goes first; the help
            // line comes next, and the stroke bitmap is drawn last, on top.
            InternalClear(canvas);

            if (ShowHelpLine) DrawHelpLine(canvas);

            _signature.Draw(canvas);
        }

        public bool OnTouch(View view, MotionEvent motionEvent)
        {
            // Events reach the helper only when Editable is true. Every touch is still consumed by
            // returning true and followed by a redraw, so a read-only signature also swallows
            // gestures.
            if (Editable)
            {
                _signature.Add(motionEvent, view);
            }

            Invalidate();
            return true;
        }

        public void SurfaceChanged(ISurfaceHolder holder, Format format, int width, int height)
        {
            if (_signature != null)
            {
                // Saved data is loaded only while the helper holds no segments. A surface change
                // after the user has drawn therefore keeps their strokes.
                if (!_signature.Initialized())
                {
                    // FromString scales the points by the current signature size. If UpdateSize
                    // has not run yet, the points stay in field units and nothing reaches the
                    // bitmap.
                    _signature.FromString(PointsData);
                }
            }
        }

        public void SurfaceCreated(ISurfaceHolder holder)
        {
            // ignore
        }

        public void SurfaceDestroyed(ISurfaceHolder holder)
        {
            // ignore
        }

        /// <summary>
        /// Stores each stroke as a (start, end) pair in control pixels and draws it into _bitmap as
        /// it is added. Draw therefore only copies the bitmap instead of replaying the list.
        /// </summary>
        private class Signature : IDisposable
        {
            private List<System.Tuple<PointF, PointF>> _points;
            /// <summary>
            /// End of the last segment during a drag. It is null between strokes, so the next Move
            /// only records a starting point.
            /// </summary>
            private PointF _previousPoint;
            /// <summary>
            /// The view rectangle in its parent's coordinates, taken at Down. Move events outside
            /// it end the current stroke.
            /// </summary>
            private Rect _viewBounds;

            private Bitmap _bitmap;
            private Canvas _bitmapCanvas;

            public Paint Paint { get; set; }
            public float OriginalHeight { get; set; }
            public float OriginalWidth { get; set; }
            public float FieldWidth { get; set; }
            public float FieldHeight { get; set; }
            /// <summary>
            /// SignatureWidth and SignatureHeight are the control size set by SizeChanged. They are
            /// the numerators of the scale factors and the size of a newly created bitmap.
            /// </summary>
            public float SignatureHeight { get; set; }
            public float SignatureWidth { get; set; }

            public string Orientation { get; set; }

            public string PointsData { get; set; }

            public Signature()
            {
                _points = new List<System.Tuple<PointF, PointF>>();
            }

            public void Initialize()
            {
                Paint = new Paint();
                Paint.StrokeWidth = 3;
                Paint.AntiAlias = true;
                Paint.SetStyle(Paint.Style.Stroke);
                Paint.StrokeJoin = Paint.Join.Round;
                Paint.StrokeCap = Paint.Cap.Round;
                Paint.Dither = true;
            }

            public bool Initialized()
            {
                // An empty signature counts as not initialised, so SurfaceChanged may load data
                // into it.
                return _points.Count > 0;
            }

            public void FromString(string data)
            {
                // For null or empty text, or text whose first character is '{', the method returns
                // and the existing points are left unchanged.
                if (string.IsNullOrEmpty(data) || data.IndexOf("{") == 0) return;

                // Newlines become spaces so the text splits into one flat list of numbers. A '\r'
                // left from a CRLF stays on a number until Trim removes it.
                data = data.Replace('\n', ' ');

                var parts = data.Split(' ');
                _points.Clear();

                var tmp = new float[4];
                // Reads groups of four numbers as x1 y1 x2 y2. A trailing partial group is
                // dropped, and a group with any unparsable or negative value is skipped whole, so
                // "10 20 30 40 5 6" gives one segment.
                for (int index = 0; index + 3 < parts.Length; index += 4)
                {
                    if (float.TryParse(parts[index].Trim(), out tmp[0]) &&
                        float.TryParse(parts[index + 1].Trim(), out tmp[1]) &&
                        float.TryParse(parts[index + 2].Trim(), out tmp[2]) &&
                        float.TryParse(parts[index + 3].Trim(), out tmp[3]) &&
                        tmp[0] >= 0 && tmp[1] >= 0 && tmp[2] >= 0 && tmp[3] >= 0)
                    {
                        _points.Add(new Tuple<PointF, PointF>(new PointF(tmp[0], tmp[1]), new PointF(tmp[2], tmp[3])));
                    }
                }

                // Stored data is in field units. This converts it to control size and draws every
                // segment into a fresh bitmap.
                TransformPoints(false);
            }

            public override string ToString()
            {
                TransformPoints(true);

                if (_points == null || _points.Count == 0) return string.Empty;

                var sb = new StringBuilder();
                foreach (var point in _points)
                {
                    // Each segment is written as one line of four truncated integers. For example,
                    // (10.7, 20.2) to (30.9, 40.5) in field units becomes "10 20 30 40".
                    sb.AppendFormat("{0} {1} {2} {3}" + Environment.NewLine,
                        (int)point.Item1.X, (int)point.Item1.Y,
                        (int)point.Item2.X, (int)point.Item2.Y);
                }

                // Removes the last character, which is the end of the final line's newline.
                if (sb.Length > 0) sb.Remove(sb.Length - 1, 1);
                var result = sb.ToString();
                // Converting back also drops the current bitmap and redraws every segment into a
                // new one.
                TransformPoints(false);
                return result;
            }

            public void Clear()
            {
                // Paint and sizes are kept so drawing can resume. The next DrawLine creates a new
                // bitmap.
                _previousPoint = null;
                _points.Clear();
                PointsData = string.Empty;

                // If there is old content
                if (_bitmap != null)
                {
                    // Recycle frees the bitmap's native pixel memory before the managed wrapper is
                    // disposed.
                    if (!_bitmap.IsRecycled) _bitmap.Recycle();
                    _bitmap.Dispose();
                    _bitmap = null;
                }

                if (_bitmapCanvas != null)
                {
                    _bitmapCanvas.Dispose();
                    _bitmapCanvas = null;
                }
            }

            /// <summary>
            /// Sizes the changed.
            ///
            /// Ensures that our points data is consistent with the new size.
            /// </summary>
            /// <param name="newWidth">New width.</param>
            /// <param name="newHeight">New height.</param>
            public void SizeChanged(float newWidth, float newHeight, string orientation)
            {
                // Transform current points data to the 'original' dimensions of the device or video capture.
                TransformPoints(true);

                // Change SignatureControl points data to fit new dimensions.
                SignatureWidth = newWidth;
                SignatureHeight = newHeight;
                Orientation = orientation;

                TransformPoints(false);
            }

            public void TransformPoints(bool toPlugin)
            {
                // Without a positive control size there is nothing to scale by, so the points keep
                // their current units.
                if (SignatureWidth <= 0 || SignatureHeight <= 0) return;

                float scaleFactorWidth, scaleFactorHeight;

                if(Orientation == "Portrait")
                {
                    // The scale factor is control pixels per field unit. A 600-wide control over a
                    // 300-wide field gives 2, so converting to field units halves X and converting
                    // back doubles it.
                    scaleFactorWidth = (float) SignatureWidth / FieldWidth;
                    scaleFactorHeight = (float) SignatureHeight / FieldHeight;
                }
                else
                {
                    scaleFactorWidth = (float)SignatureWidth / FieldWidth;
                    scaleFactorHeight = (float)SignatureHeight / FieldHeight;
                }

                // Converting to control size drops the old bitmap, so the first DrawLine below
                // creates one at the current size. Converting to field units keeps the bitmap,
                // because the points are always converted back afterwards.
                if (_bitmap != null && _bitmapCanvas != null && !toPlugin)
                {
                    _bitmap = null;
                    _bitmapCanvas = null;
                }

                // For each item in the list, transform the points..
                foreach (var point in _points)
                {
                    // The tuples hold references to mutable PointF objects, so scaling rewrites
                    // the stored segments in place instead of building a new list.
                    if (toPlugin)
                    {
                        // To the 'original' size of the signature.
                        point.Item1.X = point.Item1.X / scaleFactorWidth;
                        point.Item1.Y = point.Item1.Y / scaleFactorHeight;
                        point.Item2.X = point.Item2.X / scaleFactorWidth;
                        point.Item2.Y = point.Item2.Y / scaleFactorHeight;
                    }
                    else
                    {
                        point.Item1.X = point.Item1.X * scaleFactorWidth;
                        point.Item1.Y = point.Item1.Y * scaleFactorHeight;
                        point.Item2.X = point.Item2.X * scaleFactorWidth;
                        point.Item2.Y = point.Item2.Y * scaleFactorHeight;
                    }

                    // Only the transform to control size redraws each segment.
                    if (!toPlugin) DrawLine(point.Item1, point.Item2);
                }
            }

            public void Add(MotionEvent motionEvent, View view)
            {
                if (motionEvent.Action == MotionEventActions.Down)
                {
                    // The bounds are in the parent's coordinates, which is why the Move check adds
                    // view.Left and view.Top to the event's view-local position.
                    _viewBounds = new Rect(view.Left, view.Top, view.Right, view.Bottom);
                    _previousPoint = new PointF(motionEvent.GetX(), motionEvent.GetY());
                }
                else if (motionEvent.Action == MotionEventActions.Up || motionEvent.Action == MotionEventActions.Cancel)
                {
                    _previousPoint = null;
                }
                else if (motionEvent.Action == MotionEventActions.Move)
                {
                    PointF curPoint;

                    // Leaving the view ends the stroke without adding a segment. The next sample
                    // inside starts a new stroke, so no line joins across the gap.
                    if (!_viewBounds.Contains(view.Left + (int)motionEvent.GetX(), view.Top + (int)motionEvent.GetY()))
                    {
                        _previousPoint = null;
                        return;
                    }

                    if (_previousPoint == null)
                    {
                        _previousPoint = new PointF(motionEvent.GetX(), motionEvent.GetY());
                        return;
                    }

                    // Samples batched since the previous Move are replayed in order before the
                    // current position, so fast strokes keep their shape. Two historical samples
                    // plus the current one give up to three segments.
                    for (int i = 0; i < motionEvent.HistorySize; i++)
                    {
                        curPoint = new PointF(motionEvent.GetHistoricalX(i), motionEvent.GetHistoricalY(i));
                        if (!curPoint.Equals(_previousPoint))
                        {
                            // The start is copied, so a stored segment does not share a PointF
                            // with _previousPoint. curPoint itself is shared, because it becomes
                            // the next start and is copied again there.
                            _points.Add(
                                new Tuple<PointF, PointF>(new PointF(_previousPoint.X, _previousPoint.Y), curPoint));
                            DrawLine(_previousPoint, curPoint);
                        }
                        _previousPoint = curPoint;
                    }

                    curPoint = new PointF(motionEvent.GetX(), motionEvent.GetY());
                    if (!curPoint.Equals(_previousPoint))
                    {
                        _points.Add(new Tuple<PointF, PointF>(new PointF(_previousPoint.X, _previousPoint.Y), curPoint));
                        DrawLine(_previousPoint, curPoint);
                    }

                    _previousPoint = curPoint;
                }
            }

            private void DrawLine(PointF startPoint, PointF endingPoint)
            {
                // The bitmap is created on first use at the current control size. A new ARGB_8888
                // bitmap starts transparent, so the background drawn in OnDraw shows through.
                if (_bitmap == null)
                {
                    // Create an empty bitmap of the proper size...
                    _bitmap = Bitmap.CreateBitmap((int) SignatureWidth, (int) SignatureHeight, Bitmap.Config.Argb8888);
                    _bitmapCanvas = new Canvas(_bitmap);
                }

                var path = new Path();
                path.MoveTo(startPoint.X, startPoint.Y);
                path.LineTo(endingPoint.X, endingPoint.Y);
                _bitmapCanvas.DrawPath(path, Paint);
            }

            public void Draw(Canvas canvas)
            {
                // Nothing is drawn until the first segment has created the bitmap. The bitmap is
                // drawn at the view origin without scaling.
                if (_bitmap != null)
                {
                    canvas.DrawBitmap(_bitmap, 0, 0, Paint);
                }
            }

            #region IDisposable Members

            /// <summary>
            /// Works like Clear, but also discards the point list, so the helper cannot be used
            /// after this call.
            /// </summary>
            public void Dispose()
            {
                _previousPoint = null;
                if (_points != null)
                {
                    _points.Clear();
                    _points = null;
                }
                PointsData = string.Empty;

                // If there is old content
                if (_bitmap != null)
                {
                    if (!_bitmap.IsRecycled) _bitmap.Recycle();
                    _bitmap.Dispose();
                    _bitmap = null;
                }

                if (_bitmapCanvas != null)
                {
                    _bitmapCanvas.Dispose();
                    _bitmapCanvas = null;
                }
            }

            #endregion IDisposable Members
        }
    }
}
