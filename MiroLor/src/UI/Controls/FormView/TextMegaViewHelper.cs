using System.Collections.Generic;
using System.ComponentModel;
using Android.Graphics;
using Android.Text;
using Android.Views;
using Android.Text.Style;
using Android.Text.Method;
using Android.Widget;
using System;
using System.Linq;
using System.Threading.Tasks;
using DrabeRia.Common.Contracts.Shared.Types;
using Android.Runtime;
using Android.App;
using MiroLor.UI.Layouts.FormView;
using Client.Core.ViewModels.Helpers;
using Client.Core.ViewModels;
using Android.Views.InputMethods;
using Android.Util;
using Android.Content;
using System.Numerics;
using Client.Core.BusinessLayer;
using MiroLor.UI.Helpers;
using MiroLor.UI.Controls.Validation;

namespace MiroLor.UI.Controls.FormView
{
    /// <summary>
    /// Static helpers that draw a text field's value onto the form canvas and swap in a live editor
    /// over it when tapped.
    /// </summary>
    public static class TextMegaViewHelper
    {
        public static void Draw(MegaView mv, DrawPosition dp, Canvas c)
        {
            BaseMegaViewHelper.Draw(mv, dp, c);


            //Important: this needs to happen AFTER all other drawing, 
            // as drawing time calculations (specifically for Center aligned text) is sensitive

            if (dp.textLayout != null && !string.IsNullOrWhiteSpace(dp.value.DisplayText))
            {
                // Clipping to the field box keeps long or wrapped text from spilling onto
                // neighbouring fields; it is never restored here, so it relies on the caller's
                // canvas save/restore.
                c.ClipRect(0, 0, dp.w, dp.h);

                // Non-textarea text is shifted down by the offset computed in SetStaticLayout so
                // it sits vertically centred; the translate must be undone after drawing so later
                // drawing is not shifted.
                if (dp.position.Field.Type != FieldType.TextArea)                   // special case for textarea, we want the text to start from the top always (and not the middle)
                    c.Translate(0, dp.verticalTextOffset);

                dp.textLayout.Draw(c);

                if (dp.position.Field.Type != FieldType.TextArea)                   // special case for textarea, we want the text to start from the top always (and not the middle)
                    c.Translate(0, -dp.verticalTextOffset);
            }
        }

        /// <summary>
        /// Places an EditText over the field's on-screen rectangle at the current zoom, hides the
        /// drawn text and shows the soft keyboard; the editor is torn down in
        /// OnEditTextFocusChange.
        /// </summary>
        public static void Click(MegaView megaView, DrawPosition drawPosition)
        {
            Matrix matrix = megaView.ScalingParent.TransformMatrix;
            var editText = new TextMegaViewHelperEditText(megaView.Context);


            // fgPaint is only set by SetStaticLayout; without it the text size, colour and
            // typeface below would throw.
            if (drawPosition.fgPaint == null)
                SetStaticLayout(drawPosition, megaView.FormScaleRatio, megaView.TextPaints);

            // matrix the 4 corners of the textbounds rect
            // then create a new rect from the scaled corners
            float[] topLeftOfTextBoundsRect = { drawPosition.l, drawPosition.t + ((View)megaView.Parent).GetY() };
            // Field bounds are in page coordinates, so the parent's Y offset is added before
            // mapping through the zoom matrix to get screen coordinates.
            float[] bottomRightOfTextBoundsRect = { drawPosition.r, drawPosition.b + ((View)megaView.Parent).GetY() };
            float[] m = new float[9];

            matrix.MapPoints(topLeftOfTextBoundsRect);
            matrix.MapPoints(bottomRightOfTextBoundsRect);
            matrix.GetValues(m);

            // m[0] is the matrix X scale; zoom is assumed uniform, so it also serves as the text
            // scale. For example, a 12px paint at 2x zoom gives a 24px editor font.
            float currentScale = m[0];

            // calculate and set the size of the input
            editText.SetTextSize(ComplexUnitType.Px, drawPosition.fgPaint.TextSize * currentScale);  // have to use Px here, since the matrix reflates the screen with the current zoom

            // calculate and set the LayoutParams of the newly created item
            AbsoluteLayout.LayoutParams layoutParams = new AbsoluteLayout.LayoutParams(
                (int)(bottomRightOfTextBoundsRect[0] - topLeftOfTextBoundsRect[0]), (int)(bottomRightOfTextBoundsRect[1] - topLeftOfTextBoundsRect[1]),
                (int)topLeftOfTextBoundsRect[0], (int)topLeftOfTextBoundsRect[1]);

            editText.DrawPosition = drawPosition;
            editText.MegaView = megaView;
            // The editor starts from the formatted display text, and this is the text sent back to
            // the calculation on blur.
            editText.Text = drawPosition.value.DisplayText;
            editText.CompoundDrawablePadding = 0;
            editText.FocusChange += OnEditTextFocusChange;
            editText.SetPadding(0, 0, 0, 0);
            editText.ImeOptions = ImeAction.Next;

            // The editor has to be attached and focused before ShowSoftInput, otherwise the
            // keyboard has no target view.
            megaView.MainParent.AddView(editText, layoutParams);

            editText.RequestFocus();

            var inputMethodManager = megaView.Context.GetSystemService(Android.Content.Context.InputMethodService).JavaCast<InputMethodManager>();
            inputMethodManager.ShowSoftInput(editText, ShowFlags.Implicit);

            // The drawn text is hidden so it does not show through behind the editor; focus loss
            // sets it visible again.
            drawPosition.Visibility = ViewStates.Invisible;
            megaView.Invalidate();

            // TransformMatrix is a property that exists within the ScalingParent and we need to simulate 
            // causing this property to change it's value. Assigning the same value will not cause it to
            // be triggered. Therefore, we will assign itself just to get it to fire notifying the
            // subscribers to refresh the UI
            megaView.ScalingParent.TransformMatrix = megaView.ScalingParent.TransformMatrix;

            // setup textview to be single-line or multi-line depending on field type
            GravityFlags gFlags;
            // A null or unknown alignment falls back to Start, matching the AlignNormal default in
            // SetStaticLayout.
            switch (drawPosition.position.Align?.ToLower() ?? "")
            {
                case "left":
                    gFlags = GravityFlags.Start;
                    break;
                case "right":
                    gFlags = GravityFlags.Right;
                    break;
                case "center":
                    gFlags = GravityFlags.CenterHorizontal;
                    break;
                default:
                    gFlags = GravityFlags.Start;
                    break;
            }

            var inputFilters = new List<IInputFilter>();

            if (drawPosition.position.Field.Type == FieldType.TextArea)
            {
                editText.SetSingleLine(false);
                editText.InputType = Android.Text.InputTypes.ClassText | Android.Text.InputTypes.TextVariationLongMessage | Android.Text.InputTypes.TextFlagMultiLine | Android.Text.InputTypes.TextFlagImeMultiLine;
                editText.Gravity = GravityFlags.Top | gFlags;
            }
            else if (string.Equals(drawPosition.position.Field.Keyboard, "numeric", StringComparison.InvariantCultureIgnoreCase))
            {
                // numeric
                editText.InputType = Android.Text.InputTypes.ClassNumber | Android.Text.InputTypes.NumberFlagSigned | Android.Text.InputTypes.NumberFlagDecimal;
                editText.Gravity = GravityFlags.CenterVertical | gFlags;
            }
            else if (drawPosition.position.Field.Type == FieldType.Number)
            {
                // text
                editText.InputType = Android.Text.InputTypes.ClassText;
                // Numeric fields without the numeric keyboard keep a text keyboard, and the filter
                // limits what they accept.
                inputFilters.Add(new NumericFieldInputFilter());
                editText.Gravity = GravityFlags.CenterVertical | gFlags;
            }
            else
            {
                // text
                editText.InputType = Android.Text.InputTypes.ClassText;
                editText.Gravity = GravityFlags.CenterVertical | gFlags;
            }

            // The length filter is added after any numeric filter, and SetFilters replaces all
            // existing filters, so both must be in this one array.
            if (drawPosition.position.Field.CharacterLimit.HasValue)
                inputFilters.Add(new InputFilterLengthFilter(drawPosition.position.Field.CharacterLimit.Value));

            editText.SetFilters(inputFilters.ToArray());

            // Set field colors
            Android.Graphics.Color backgroundColor = BaseMegaViewHelper.GetBackgroundColor(drawPosition.position.FocusColor ?? drawPosition.position.BackgroundColor);
            editText.SetBackgroundColor(backgroundColor);
            editText.SetTextColor(drawPosition.fgPaint.Color);
            editText.Typeface = drawPosition.fgPaint.Typeface;

            //put the cursor at the end of the text
            editText.SetSelection(editText.Length());

            // specific changes for textarea
            if (drawPosition.position.Field.Type == FieldType.TextArea)
            {
                // Matches the extra line spacing of the drawn StaticLayout so text does not jump
                // when the editor opens.
                editText.SetLineSpacing(drawPosition.textLayout.SpacingAdd, 1);
            }
            else
            {
                // Single-line editors move to the next field from the IME Next action; textareas
                // keep Enter for new lines.
                editText.EditorAction += (sender, e) =>
                {
                    try
                    {
                        if (ImeAction.Next == e.ActionId)
                        {
                            megaView.ClickNext(drawPosition, Keycode.Tab);
                        }
                    }
                    catch (Exception ex)
                    {
                        Client.Core.ServiceAccessLayer.Logger.LogException(ex);
                    }

                };
                // Hardware Enter and Tab keys also advance, handled by KeyListener.
                editText.SetOnKeyListener(new KeyListener(megaView, drawPosition));
            }
        }

        /// <summary>
        /// Same scale arithmetic as in Click, returning the editor font size in screen pixels.
        /// </summary>
        private static float GetTextSize(Matrix matrix, MegaView megaView, DrawPosition drawPosition)
        {
            float[] topLeftOfTextBoundsRect = { drawPosition.l, drawPosition.t + ((View)megaView.Parent).GetY() };
            float[] bottomRightOfTextBoundsRect = { drawPosition.r, drawPosition.b + ((View)megaView.Parent).GetY() };
            float[] m = new float[9];

            matrix.MapPoints(topLeftOfTextBoundsRect);
            matrix.MapPoints(bottomRightOfTextBoundsRect);
            matrix.GetValues(m);

            float currentScale = m[0];

            // this ends up being the scaled version of the font
            return drawPosition.fgPaint.TextSize * currentScale;  // have to use Px here, since the matrix reflates the screen with the current zoom
        }

        /// <summary>
        /// Field box offset by the parent's Y, without zoom mapping.
        /// </summary>
        private static AbsoluteLayout.LayoutParams GetLayoutParams(MegaView megaView, DrawPosition drawPosition)
        {
            float[] topLeftOfTextBoundsRect = { drawPosition.l, drawPosition.t + ((View)megaView.Parent).GetY() };
            float[] bottomRightOfTextBoundsRect = { drawPosition.r, drawPosition.b + ((View)megaView.Parent).GetY() };

            return new AbsoluteLayout.LayoutParams(
                (int)(bottomRightOfTextBoundsRect[0] - topLeftOfTextBoundsRect[0]), (int)(bottomRightOfTextBoundsRect[1] - topLeftOfTextBoundsRect[1]),
                (int)topLeftOfTextBoundsRect[0], (int)topLeftOfTextBoundsRect[1]);
        }



        /// <summary>
        /// On blur, the text is committed and the editor removed. This is posted so it runs after
        /// the focus change finishes, rather than removing the view during its own focus callback.
        /// </summary>
        private static void OnEditTextFocusChange(object sender, View.FocusChangeEventArgs e)
        {
            try
            {
                if (!e.HasFocus)
                {
                    var et = (TextMegaViewHelperEditText)sender;
                    et.Post(() =>
                    {
                        // The value is committed before the view is disposed, since Text cannot be
                        // read after Dispose.
                        et.DrawPosition.value.SendToCalc(new Client.Core.BusinessLayer.Calculation.CalculationFieldValue(et.Text));
                        et.FocusChange -= OnEditTextFocusChange;
                        if (et.MegaView.MainParent != null)
                            et.MegaView.MainParent.RemoveView(et);
                        // The handler is unhooked and the view detached first; Dispose comes last
                        // because the view is still used above.
                        et.Dispose();                   // to be 200% sure events get deregistered and handlers/listeners don't hang onto stuff

                        et.DrawPosition.Visibility = Android.Views.ViewStates.Visible;
                        et.MegaView.Invalidate();

                        if (et.MegaView.ScalingParent != null)
                            // TransformMatrix is a property that exists within the ScalingParent and we need to simulate 
                            // causing this property to change it's value. Assigning the same value will not cause it to
                            // be triggered. Therefore, we will assign itself just to get it to fire notifying the
                            // subscribers to refresh the UI
                            et.MegaView.ScalingParent.TransformMatrix = et.MegaView.ScalingParent.TransformMatrix;
                    });
                }
            }
            catch (Exception ex)
            {
                Client.Core.ServiceAccessLayer.Logger.LogException(ex);
            }
        }

        /// <summary>
        /// Returns false when the MegaView has been collected, so callers can stop handling updates
        /// for it.
        /// </summary>
        public static async Task<bool> PositionUpdateHandler(WeakReference<MegaView> megaView, FieldPositionViewModel position, DrawPosition dp, PropertyChangedEventArgs e)
        {
            await BaseMegaViewHelper.PositionUpdateHandler(megaView, position, dp, e);

            MegaView mv = null;
            if (megaView.TryGetTarget(out mv))
            {
                // The layout is only rebuilt when there is visible text; otherwise the previous
                // textLayout stays in place.
                if (!string.IsNullOrWhiteSpace(dp.value.DisplayText))
                    SetStaticLayout(dp, mv.FormScaleRatio, mv.TextPaints);
            }
            else
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Unlike the position handler, this always rebuilds the layout, so an empty or pending
        /// value replaces stale text. It returns true even when the view is gone.
        /// </summary>
        public static async Task<bool> ValueUpdateHandler(WeakReference<MegaView> megaView, FieldValueViewModel value, DrawPosition dp, PropertyChangedEventArgs e)
        {
            await BaseMegaViewHelper.ValueUpdateHandler(megaView, value, dp, e);

            MegaView mv = null;
            if (megaView.TryGetTarget(out mv))
                SetStaticLayout(dp, mv.FormScaleRatio, mv.TextPaints);

            return true;
        }

        /// <summary>
        /// Builds the paint, StaticLayout and vertical offset that Draw uses; it must run before
        /// Draw or Click rely on fgPaint and textLayout.
        /// </summary>
        public static void SetStaticLayout(DrawPosition dp, float formScaleRatio, Dictionary<string, GFTextPaint> textPaints)
        {
            var paint = GetPaint(dp.position.ScaledFontSize ?? 0, dp.position.Color, dp.position.FontName, formScaleRatio, textPaints);
            dp.fgPaint = paint;

            Layout.Alignment alignment = Layout.Alignment.AlignNormal;
            switch ((dp.position.Align ?? "").ToLower())
            {
                case "left":
                    alignment = Layout.Alignment.AlignNormal;
                    break;
                case "right":
                    alignment = Layout.Alignment.AlignOpposite;
                    break;
                case "center":
                    alignment = Layout.Alignment.AlignCenter;
                    break;
                default:
                    alignment = Layout.Alignment.AlignNormal;
                    break;
            }

            var wrapText = dp.position.WrapText ?? false;
            // Textareas always wrap; Text wraps only when WrapText is set. All
            // other types are drawn as a single block.
            bool isMultiLine = dp.position.Field.Type == FieldType.TextArea || (wrapText && (dp.position.Field.Type == FieldType.TextBox));
            var isPendingAutoNumber = dp.value.IsPendingAutoNumber;

            string source = GetStaticLayoutSource(dp.value, isPendingAutoNumber);

            // need to modify the paint to put the user in some way that the
            // auto number is pending determination from the web.
            var newPaint = isPendingAutoNumber ? GetPaint(dp.position.ScaledFontSize ?? 0, "#777777", dp.position.FontName, formScaleRatio, textPaints, Android.Graphics.TypefaceStyle.Italic) : paint;

            // The width is the field width in pixels. spacingAdd is the configured line height
            // minus the font's natural spacing for multi-line fields; for single-line fields it is
            // the box height.
            dp.textLayout = new StaticLayout(
                                   source,
                                   newPaint,
                                   (int)(dp.r - dp.l),
                                   alignment,
                                   1.0f,
                                   isMultiLine ? (dp.position.ScaledLineHeight * formScaleRatio - paint.FontSpacing) ?? 0 : dp.b - dp.t,
                                   false);

            // Single-line text is centred by taking half the box height minus half the sample
            // glyph height. For example, a 40px box with 14px glyphs gives 20 - 7 = 13.
            dp.verticalTextOffset = (isMultiLine ? paint.textBounds.Height() / 2.0f : (int)((dp.b - dp.t) / 2.0f) - (paint.textBounds.Height() >> 1));
        }

        private static string GetStaticLayoutSource(FieldValueViewModel value, bool isPendingAutoNumber)
        {
            if (isPendingAutoNumber)
                return JargonManager.AUTONUMBER_PENDING;
            else
                return value.DisplayText ?? "";
        }

        /// <summary>
        /// Paints are cached per size, colour, font and style. The size is unscaled in the key
        /// because formScaleRatio is constant for a form's cache.
        /// </summary>
        public static GFTextPaint GetPaint(float fontSize, string color, string fontName, float formScaleRatio, Dictionary<string, GFTextPaint> textPaints, Android.Graphics.TypefaceStyle typeFaceStyle = Android.Graphics.TypefaceStyle.Normal)
        {
            // note, we don't do formScaleRatio on the lookup, since it's constant for the form and we don't have to account for it
            var key = fontSize.ToString() + "|" + color + "|" + fontName + "|" + typeFaceStyle.ToString();

            if (!textPaints.ContainsKey(key))
            {
                GFTextPaint paint = new GFTextPaint();

                // formScaleRatio is how much the form is scaled by. Since font sizes are defined in PDF in inches
                // and the the conversion to pixels is rough at best, the formScaleRatio helps resolve that and ensure
                // that the font size is scaled accordingly

                paint.TextSize = fontSize * formScaleRatio;

                // A blank colour falls back to opaque black; any given colour is forced to full
                // alpha.
                Android.Graphics.Color col = (((!string.IsNullOrWhiteSpace(color)) ? Helpers.ColorHelper.HexStringToColor(color, defaultAlpha: 255) : Android.Graphics.Color.Black));
                paint.Color = col;

                // Font names map only to Android's built-in families; unknown or null names use
                // sans-serif.
                switch ((fontName ?? "").ToLower())
                {
                    case "arial":
                        {
                            paint.SetTypeface(Android.Graphics.Typeface.Create(Android.Graphics.Typeface.SansSerif, typeFaceStyle));
                        }
                        break;
                    case "helvetica":
                        {
                            paint.SetTypeface(Android.Graphics.Typeface.Create(Android.Graphics.Typeface.SansSerif, typeFaceStyle));
                        }
                        break;
                    case "courier":
                    case "courier new":
                        {
                            paint.SetTypeface(Android.Graphics.Typeface.Create(Android.Graphics.Typeface.Monospace, typeFaceStyle));
                        }
                        break;
                    case "times":
                        {
                            paint.SetTypeface(Android.Graphics.Typeface.Create(Android.Graphics.Typeface.Serif, typeFaceStyle));
                        }
                        break;
                    case "trebuchet ms":
                        {
                            paint.SetTypeface(Android.Graphics.Typeface.Create(Android.Graphics.Typeface.SansSerif, typeFaceStyle));
                        }
                        break;
                    case "verdana":
                        {
                            paint.SetTypeface(Android.Graphics.Typeface.Create(Android.Graphics.Typeface.SansSerif, typeFaceStyle));
                        }
                        break;
                    case "georgia":
                        {
                            paint.SetTypeface(Android.Graphics.Typeface.Create(Android.Graphics.Typeface.Serif, typeFaceStyle));
                        }
                        break;
                    default:
                        paint.SetTypeface(Android.Graphics.Typeface.Create(Android.Graphics.Typeface.SansSerif, typeFaceStyle));
                        break;
                }

                paint.textBounds = new Android.Graphics.Rect();
                // This sample covers ascenders, descenders and symbols, so textBounds gives a
                // stable text height for vertical centring whatever the value is.
                const string abc = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghiljklmnopqrstuvwxyz1234567890!@#$%^&*()-=_+~`,.<>?/;:'\\\"[]{}";
                paint.GetTextBounds(abc, 0, abc.Length, paint.textBounds);

                textPaints[key] = paint;
            }

            return textPaints[key];
        }

        /// <summary>
        /// Holds weak references so the listener, which is kept by the Java side, does not keep the
        /// view or position alive.
        /// </summary>
        public class KeyListener : Java.Lang.Object, View.IOnKeyListener
        {
            System.WeakReference<MegaView> mv;
            System.WeakReference<DrawPosition> dp;


            public KeyListener(MegaView mv, DrawPosition dp)
            {
                this.mv = new System.WeakReference<MegaView>(mv);
                this.dp = new System.WeakReference<DrawPosition>(dp);
            }

            public bool OnKey(View v, Keycode keyCode, KeyEvent e)
            {
                try
                {
                    MegaView megaView = null;
                    DrawPosition drawPosition = null;

                    // Enter fires on key-up and Tab on key-down. Returning true consumes the key
                    // so it does not also insert a character.
                    if ((keyCode == Keycode.Enter && e.Action == KeyEventActions.Up)
                        || (keyCode == Keycode.Tab && e.Action == KeyEventActions.Down))
                    {
                        if (mv != null && dp != null)
                        {
                            if (mv.TryGetTarget(out megaView) && dp.TryGetTarget(out drawPosition))
                            {
                                megaView.ClickNext(drawPosition, keyCode);
                                return true;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Client.Core.ServiceAccessLayer.Logger.LogException(ex);
                }
                return false;
            }
        }

        /// <summary>
        /// EditText that carries the field it edits, so the static focus handler can find it from
        /// the sender.
        /// </summary>
        public class TextMegaViewHelperEditText : EditText
        {
            public TextMegaViewHelperEditText(Context context) : base(context)
            {
            }

            public TextMegaViewHelperEditText(Context context, IAttributeSet attrs) : base(context, attrs)
            {
            }

            public TextMegaViewHelperEditText(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
            {
            }

            public DrawPosition DrawPosition { get; set; }
            public MegaView MegaView { get; set; }
        }
    }
}
