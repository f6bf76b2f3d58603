using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Client.Core.ServiceAccessLayer;
using Client.Core.ViewModels;
using DrabeRia.Common.Contracts.Shared.Types;
using MiroLor.UI.Activities;
using MiroLor.UI.Helpers;
using MiroLor.UI.Layouts.FormView;

namespace MiroLor.UI.Controls.FormView
{
    /// <summary>
    /// The form layer of one page: it sits over the page's background picture in its
    /// ImageAbsoluteLayout, keeps a DrawPosition for every field position of the page, lets the
    /// field type's MegaViewHelper prepare and draw each of them, and sends a tap to the helper of
    /// the field under it.
    /// </summary>
    public class MegaView : View, IActivityResultHandler
    {
        /// <summary>
        /// Null until LoadPositions has run, and again after UnloadPositions. DrawPositions then
        /// reads as an empty list.
        /// </summary>
        private List<DrawPosition> drawPositions;
        private Dictionary<FieldPositionViewModel, DrawPosition> byPosition = new Dictionary<FieldPositionViewModel, DrawPosition>();
        /// <summary>
        /// One value can back several positions, so each value keeps a list of them. Its
        /// PropertyChanged is subscribed only once.
        /// </summary>
        private Dictionary<FieldValueViewModel, List<DrawPosition>> byValue = new Dictionary<FieldValueViewModel, List<DrawPosition>>();

        public MegaView(Context context) : base(context)
        {
        }

        public int PageNumber { get; set; }

        /// <summary>
        /// Render pixels per scaled page unit: the page's render width over its scaled width.
        /// </summary>
        public float FormScaleRatio { get; private set; } = 1;

        public Dictionary<string, GFTextPaint> TextPaints { get; } = new Dictionary<string, GFTextPaint>();

        /// <summary>
        /// The page stack that zooms and scrolls this page.
        /// </summary>
        public FormViewLayout ScalingParent => Parent?.Parent as FormViewLayout;

        /// <summary>
        /// The form canvas that holds the page stack; live editors are placed on it in screen
        /// coordinates.
        /// </summary>
        public FormViewMainLayout MainParent => ScalingParent?.Parent as FormViewMainLayout;

        private ImageAbsoluteLayout PageLayout => Parent as ImageAbsoluteLayout;

        public IList<DrawPosition> DrawPositions => drawPositions ?? new List<DrawPosition>();

        protected override void OnAttachedToWindow()
        {
            base.OnAttachedToWindow();
            // Positions are built on attach and released on detach, so the view models hold no
            // handlers into a detached view.
            LoadPositions();
        }

        protected override void OnDetachedFromWindow()
        {
            base.OnDetachedFromWindow();
            UnloadPositions();
        }

        /// <summary>
        /// Before layout, Width is 0 and the page's RenderWidth is used instead. If either width is
        /// unknown, the ratio is 1. Example: render width 1200 and scaled width 600 give a ratio of
        /// 2.
        /// </summary>
        private float CurrentScaleRatio()
        {
            var page = PageLayout?.Page;
            var renderWidth = Width > 0 ? Width : PageLayout?.RenderWidth ?? 0;
            if (page == null || page.ScaledWidth <= 0 || renderWidth <= 0)
                return 1;
            return renderWidth / page.ScaledWidth;
        }

        /// <summary>
        /// Builds the draw positions of the page once, and lets each helper prepare its field.
        /// </summary>
        private void LoadPositions()
        {
            // Built only once. Without a page layout as parent, nothing is built yet;
            // EnsurePositions tries again on the next draw or tap.
            if (drawPositions != null || PageLayout == null)
                return;

            FormScaleRatio = CurrentScaleRatio();
            var page = PageLayout.Page;
            var values = PageLayout.Values;
            drawPositions = new List<DrawPosition>();

            // A position with TablePositions is replaced by its table cells and is not drawn
            // itself. Null FieldPositions count as none.
            var positions = (page.FieldPositions ?? new List<FieldPositionDef>()).Cast<FieldPositionViewModel>()
                .SelectMany(p => p.TablePositions != null ? p.TablePositions.Cast<FieldPositionViewModel>() : new[] { p });
            foreach (var position in positions)
            {
                if (position.Field == null)
                    continue;
                var value = position.FieldValue;
                // The value on the position comes first; otherwise it is looked up by field name
                // in the page's values. A position with no value gets no DrawPosition.
                if (value == null && values != null)
                    values.TryGetValue(position.Field.Name, out value);
                if (value == null)
                    continue;

                // Ids run from 1 in the order added. HandleActivityResult finds the position again
                // by this id.
                var dp = new DrawPosition(drawPositions.Count + 1, position, value);
                dp.SetBounds(FormScaleRatio);
                drawPositions.Add(dp);
                byPosition[position] = dp;
                if (!byValue.TryGetValue(value, out var list))
                {
                    byValue[value] = list = new List<DrawPosition>();
                    value.PropertyChanged += Value_PropertyChanged;
                }
                list.Add(dp);
                position.PropertyChanged += Position_PropertyChanged;
            }

            // The helpers get a weak reference, which by itself does not keep this view alive
            // while their work is pending.
            var weak = new WeakReference<MegaView>(this);
            foreach (var dp in drawPositions)
            {
                Prepare(weak, dp);
            }
        }

        /// <summary>
        /// This is async void, so an exception not caught here would escape to the synchronization
        /// context; every failure is logged instead. The position is updated before the value.
        /// </summary>
        private async void Prepare(WeakReference<MegaView> weak, DrawPosition dp)
        {
            try
            {
                await PositionUpdate(weak, dp, null);
                await ValueUpdate(weak, dp, null);
                // Post queues the redraw on the view's UI thread, whichever thread the awaits
                // ended on.
                Post(Invalidate);
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
        }

        /// <summary>
        /// Handlers are removed and images disposed. drawPositions becomes null so that the next
        /// attach builds everything again.
        /// </summary>
        private void UnloadPositions()
        {
            foreach (var position in byPosition.Keys)
                position.PropertyChanged -= Position_PropertyChanged;
            foreach (var value in byValue.Keys)
                value.PropertyChanged -= Value_PropertyChanged;
            foreach (var dp in drawPositions ?? new List<DrawPosition>())
                dp.DisposeAllImages();
            byPosition.Clear();
            byValue.Clear();
            drawPositions = null;
        }

        private async void Position_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                if (byPosition.TryGetValue((FieldPositionViewModel)sender, out var dp))
                {
                    await PositionUpdate(new WeakReference<MegaView>(this), dp, e);
                    Post(Invalidate);
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
        }

        private async void Value_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                if (byValue.TryGetValue((FieldValueViewModel)sender, out var list))
                {
                    // A copy is iterated, so a change to the list during the awaits does not break
                    // the loop.
                    foreach (var dp in list.ToList())
                        await ValueUpdate(new WeakReference<MegaView>(this), dp, e);
                    Post(Invalidate);
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
        }

        /// <summary>
        /// DisplayType 0 takes the map helper; any other display type of a GPS field takes the text
        /// helper.
        /// </summary>
        private static bool IsGpsMap(DrawPosition dp) => dp.position.DisplayType == 0;

        /// <summary>
        /// The field-type dispatch here must stay in step with ValueUpdate, DrawField and
        /// ClickField. TextArea is updated by TextMegaViewHelper but drawn by
        /// TextAreaMegaViewHelper.
        /// </summary>
        private static Task<bool> PositionUpdate(WeakReference<MegaView> mv, DrawPosition dp, PropertyChangedEventArgs e)
        {
            var p = dp.position;
            switch (p.Field.Type)
            {
                case FieldType.TextBox:
                case FieldType.Password:
                case FieldType.Number:
                case FieldType.TextArea: return TextMegaViewHelper.PositionUpdateHandler(mv, p, dp, e);
                case FieldType.DropDown: return DropDownMegaViewHelper.PositionUpdateHandler(mv, p, dp, e);
                case FieldType.Signature:
                case FieldType.eSignature:
                case FieldType.eSignatureInitials: return SignatureMegaViewHelper.PositionUpdateHandler(mv, p, dp, e);
                case FieldType.CheckBox:
                case FieldType.CheckBoxGroup: return CheckBoxMegaViewHelper.PositionUpdateHandler(mv, p, dp, e);
                case FieldType.FileAttachment: return FileAttachmentTextMegaViewHelper.PositionUpdateHandler(mv, p, dp, e);
                case FieldType.DateTime: return DateTimeMegaViewHelper.PositionUpdateHandler(mv, p, dp, e);
                case FieldType.Date: return DateMegaViewHelper.PositionUpdateHandler(mv, p, dp, e);
                case FieldType.Time: return TimeMegaViewHelper.PositionUpdateHandler(mv, p, dp, e);
                case FieldType.Image: return ImageMegaViewHelper.PositionUpdateHandler(mv, p, dp, e);
                case FieldType.Sketch: return SketchMegaViewHelper.PositionUpdateHandler(mv, p, dp, e);
                case FieldType.Database: return DatabaseMegaViewHelper.PositionUpdateHandler(mv, p, dp, e);
                case FieldType.GPS: return IsGpsMap(dp) ? GPSMapMegaViewHelper.PositionUpdateHandler(mv, p, dp, e) : GPSTextMegaViewHelper.PositionUpdateHandler(mv, p, dp, e);
                case FieldType.AutoNumber: return AutoNumberMegaViewHelper.PositionUpdateHandler(mv, p, dp, e);
                case FieldType.Barcode: return BarcodeTextMegaViewHelper.PositionUpdateHandler(mv, p, dp, e);
                default: return BaseMegaViewHelper.PositionUpdateHandler(mv, p, dp, e);
            }
        }

        private static Task<bool> ValueUpdate(WeakReference<MegaView> mv, DrawPosition dp, PropertyChangedEventArgs e)
        {
            var v = dp.value;
            switch (dp.position.Field.Type)
            {
                case FieldType.TextBox:
                case FieldType.Password:
                case FieldType.Number:
                case FieldType.TextArea: return TextMegaViewHelper.ValueUpdateHandler(mv, v, dp, e);
                case FieldType.DropDown: return DropDownMegaViewHelper.ValueUpdateHandler(mv, v, dp, e);
                case FieldType.Signature:
                case FieldType.eSignature:
                case FieldType.eSignatureInitials: return SignatureMegaViewHelper.ValueUpdateHandler(mv, v, dp, e);
                case FieldType.CheckBox:
                case FieldType.CheckBoxGroup: return CheckBoxMegaViewHelper.ValueUpdateHandler(mv, v, dp, e);
                case FieldType.FileAttachment: return FileAttachmentTextMegaViewHelper.ValueUpdateHandler(mv, v, dp, e);
                case FieldType.DateTime: return DateTimeMegaViewHelper.ValueUpdateHandler(mv, v, dp, e);
                case FieldType.Date: return DateMegaViewHelper.ValueUpdateHandler(mv, v, dp, e);
                case FieldType.Time: return TimeMegaViewHelper.ValueUpdateHandler(mv, v, dp, e);
                case FieldType.Image: return ImageMegaViewHelper.ValueUpdateHandler(mv, v, dp, e);
                case FieldType.Sketch: return SketchMegaViewHelper.ValueUpdateHandler(mv, v, dp, e);
                case FieldType.Database: return DatabaseMegaViewHelper.ValueUpdateHandler(mv, v, dp, e);
                case FieldType.GPS: return IsGpsMap(dp) ? GPSMapMegaViewHelper.ValueUpdateHandler(mv, v, dp, e) : GPSTextMegaViewHelper.ValueUpdateHandler(mv, v, dp, e);
                case FieldType.AutoNumber: return AutoNumberMegaViewHelper.ValueUpdateHandler(mv, v, dp, e);
                case FieldType.Barcode: return BarcodeTextMegaViewHelper.ValueUpdateHandler(mv, v, dp, e);
                default: return BaseMegaViewHelper.ValueUpdateHandler(mv, v, dp, e);
            }
        }

        private void DrawField(DrawPosition dp, Canvas c)
        {
            switch (dp.position.Field.Type)
            {
                case FieldType.TextBox:
                case FieldType.Password:
                case FieldType.Number: TextMegaViewHelper.Draw(this, dp, c); break;
                case FieldType.TextArea: TextAreaMegaViewHelper.Draw(this, dp, c); break;
                case FieldType.DropDown: DropDownMegaViewHelper.Draw(this, dp, c); break;
                case FieldType.Signature:
                case FieldType.eSignature:
                case FieldType.eSignatureInitials: SignatureMegaViewHelper.Draw(this, dp, c); break;
                case FieldType.CheckBox:
                case FieldType.CheckBoxGroup: CheckBoxMegaViewHelper.Draw(this, dp, c); break;
                case FieldType.FileAttachment: FileAttachmentTextMegaViewHelper.Draw(this, dp, c); break;
                case FieldType.DateTime: DateTimeMegaViewHelper.Draw(this, dp, c); break;
                case FieldType.Date: DateMegaViewHelper.Draw(this, dp, c); break;
                case FieldType.Time: TimeMegaViewHelper.Draw(this, dp, c); break;
                case FieldType.Image: ImageMegaViewHelper.Draw(this, dp, c); break;
                case FieldType.Sketch: SketchMegaViewHelper.Draw(this, dp, c); break;
                case FieldType.Database: DatabaseMegaViewHelper.Draw(this, dp, c); break;
                case FieldType.GPS:
                    if (IsGpsMap(dp)) GPSMapMegaViewHelper.Draw(this, dp, c);
                    else GPSTextMegaViewHelper.Draw(this, dp, c);
                    break;
                case FieldType.AutoNumber: AutoNumberMegaViewHelper.Draw(this, dp, c); break;
                case FieldType.Barcode: BarcodeTextMegaViewHelper.Draw(this, dp, c); break;
                default: BaseMegaViewHelper.Draw(this, dp, c); break;
            }
        }

        /// <summary>
        /// There is no default case, so a tap on a field type not listed does nothing. A barcode
        /// tap goes through the permission check first.
        /// </summary>
        private void ClickField(DrawPosition dp)
        {
            switch (dp.position.Field.Type)
            {
                case FieldType.TextBox:
                case FieldType.Password:
                case FieldType.Number:
                case FieldType.TextArea: TextMegaViewHelper.Click(this, dp); break;
                case FieldType.DropDown: DropDownMegaViewHelper.Click(this, dp); break;
                case FieldType.Signature:
                case FieldType.eSignature:
                case FieldType.eSignatureInitials: SignatureMegaViewHelper.Click(this, dp); break;
                case FieldType.CheckBox:
                case FieldType.CheckBoxGroup: CheckBoxMegaViewHelper.Click(this, dp); break;
                case FieldType.FileAttachment: FileAttachmentTextMegaViewHelper.Click(this, dp); break;
                case FieldType.DateTime: DateTimeMegaViewHelper.Click(this, dp); break;
                case FieldType.Date: DateMegaViewHelper.Click(this, dp); break;
                case FieldType.Time: TimeMegaViewHelper.Click(this, dp); break;
                case FieldType.Image: ImageMegaViewHelper.Click(this, dp); break;
                case FieldType.Sketch: SketchMegaViewHelper.Click(this, dp); break;
                case FieldType.Database: DatabaseMegaViewHelper.Click(this, dp); break;
                case FieldType.GPS:
                    if (IsGpsMap(dp)) GPSMapMegaViewHelper.Click(this, dp);
                    else GPSTextMegaViewHelper.FormViewClick(this, dp);
                    break;
                case FieldType.AutoNumber: AutoNumberMegaViewHelper.Click(this, dp); break;
                case FieldType.Barcode: BarcodeTextMegaViewHelper.CheckPermissions(this, dp); break;
            }
        }

        /// <summary>
        /// Loads the positions if needed; when the page got another render size since, every box
        /// and paint follows the new ratio.
        /// </summary>
        private void EnsurePositions()
        {
            LoadPositions();
            var ratio = CurrentScaleRatio();
            // The 0.001 tolerance keeps float noise from rebuilding everything. A real size change
            // recomputes every box, drops the cached paints so they are made again at the new
            // size, and prepares each field again.
            if (drawPositions != null && Math.Abs(ratio - FormScaleRatio) > 0.001f)
            {
                FormScaleRatio = ratio;
                TextPaints.Clear();
                var weak = new WeakReference<MegaView>(this);
                foreach (var dp in drawPositions)
                {
                    dp.SetBounds(ratio);
                    Prepare(weak, dp);
                }
            }
        }

        protected override void OnDraw(Canvas canvas)
        {
            base.OnDraw(canvas);
            // Called on each draw because the view's size is only known after layout.
            EnsurePositions();

            foreach (var dp in DrawPositions)
            {
                if (dp.Visibility != ViewStates.Visible || dp.position.Hidden == true)
                    continue;
                try
                {
                    // Each helper draws with its box's top-left at the origin. Restore runs in
                    // finally, so a field that fails does not shift the ones after it.
                    canvas.Save();
                    canvas.Translate(dp.l, dp.t);
                    DrawField(dp, canvas);
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex);
                }
                finally
                {
                    canvas.Restore();
                }
            }
        }

        /// <summary>
        /// A tap at x, y in the page stack's coordinates: the shown field under it gets the click
        /// of its helper, unless the form is locked.
        /// </summary>
        public void DoTap(MotionEvent ev, float x, float y)
        {
            EnsurePositions();
            var page = (View)Parent;
            // The tap is moved into this page's coordinates. Example: a page at x 100 and a tap at
            // x 350 give px 250.
            var px = x - (page?.GetX() ?? 0);
            var py = y - (page?.GetY() ?? 0);
            // Positions are drawn in list order, so where boxes overlap, the last one (drawn on
            // top) takes the tap.
            var dp = DrawPositions.LastOrDefault(d => d.Visibility == ViewStates.Visible && d.position.Hidden != true && d.Contains(px, py));
            // A locked form or a locked editor ignores taps.
            if (dp == null || dp.value.ParentForm?.LockedMode == true || MainParent?.EditorLocked == true)
                return;
            ClickField(dp);
        }

        /// <summary>
        /// Moves on from a field: Tab goes to the next field in tab order on this page, Enter to
        /// the next in return order. A text field that follows is opened for typing; otherwise the
        /// editor just closes.
        /// </summary>
        public void ClickNext(DrawPosition current, Keycode keyCode)
        {
            // Enter follows ReturnIndex and falls back to TabIndex; Tab uses TabIndex only.
            // Positions with no index are never chosen. If the current field has none, the
            // comparison is false and nothing follows. Example: current 3 and candidates 7, 4 and
            // 5 pick 4.
            Func<DrawPosition, int?> order = keyCode == Keycode.Enter ? d => d.position.ReturnIndex ?? d.position.TabIndex : d => d.position.TabIndex;
            var index = order(current);
            var next = DrawPositions
                .Where(d => d != current && d.Visibility == ViewStates.Visible && d.position.Hidden != true && order(d) != null && order(d) > index)
                .OrderBy(d => order(d))
                .FirstOrDefault();

            // Focus is cleared first, so the editor closes even when no field follows.
            MainParent?.ClearFocusFromChildren();
            if (next == null)
                return;
            switch (next.position.Field.Type)
            {
                case FieldType.TextBox:
                case FieldType.Password:
                case FieldType.Number:
                case FieldType.TextArea:
                    TextMegaViewHelper.Click(this, next);
                    break;
            }
        }

        public IList<FieldNameValuePair> GetBarcodeFields(DrawPosition current)
        {
            return BarcodeHelper.GetBarcodeFields(current, DrawPositions);
        }

        /// <summary>
        /// A picture chosen in ImageActivity for a field of this page: the result carries the
        /// field's id (SUBID_EXTRA).
        /// </summary>
        public void HandleActivityResult(int requestCode, Result resultCode, Intent data)
        {
            // A result without data is ignored.
            if (data == null)
                return;
            // The default -1 never matches, since ids start at 1.
            var subId = data.GetIntExtra(ImageActivity.SUBID_EXTRA, -1);
            var dp = DrawPositions.FirstOrDefault(d => d.Id == subId);
            if (dp == null)
                return;
            var weak = new WeakReference<MegaView>(this);
            // Only image and sketch fields take activity results.
            switch (dp.position.Field.Type)
            {
                case FieldType.Image:
                    ImageMegaViewHelper.ActivityResultFunc(weak, dp, resultCode, data);
                    break;
                case FieldType.Sketch:
                    SketchMegaViewHelper.ActivityResultFunc(weak, dp, resultCode, data);
                    break;
            }
        }
    }
}
