/*
 * Draws a check mark, a cross, or an outlined or filled ellipse as inline SVG for a given box
 * size. OnParametersSet does the work: it builds a stroke or fill style from ForegroundColor,
 * shrinks the box by Padding, caps it at MaxSize, makes it square for the line shapes, centres it
 * vertically and places it horizontally by Align. BuildRenderTree then only reads these cached
 * fields, so it depends on OnParametersSet having run first.
 */
using Client.Core.Helpers;
using static Client.Core.Helpers.Colors;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Mobile.UI.Common;

namespace Mobile.UI.Components.SVG
{
    public class CheckBox : ComponentBase
    {
        /// <summary>
        /// DisplayType values. Zero, 3 and any other value not named here fall to the outlined
        /// ellipse; Rectangle also draws that ellipse but skips the squaring step.
        /// </summary>
        private const int Check = 1;
        private const int Cross = 2;
        private const int Rectangle = 4;
        private const int Filled = 5;

        /// <summary>
        /// Stroke width, also used as the inset for the ends of the check and for the outlined
        /// ellipse.
        /// </summary>
        private int lineWidth = 3;
        private string style;

        private float adjustedWidth;
        private float adjustedHeight;
        private float adjustedX;
        private float adjustedY;

        [Parameter]
        public int DisplayType { get; set; }

        [Parameter]
        public Rgba ForegroundColor { get; set; }

        [Parameter]
        public ThicknessF Padding { get; set; }

        [Parameter]
        public float Width { get; set; }

        [Parameter]
        public float Height { get; set; }

        [Parameter]
        public int? MaxSize { get; set; }

        [Parameter]
        public string Align { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "svg");

            switch (DisplayType)
            {
                case Cross:
                    // Two diagonals, each running corner to corner across the adjusted box.
                    AddLine(builder, 1, adjustedX, adjustedY, adjustedX + adjustedWidth, adjustedY + adjustedHeight);
                    AddLine(builder, 2, adjustedX, adjustedY + adjustedHeight, adjustedX + adjustedWidth, adjustedY);
                    break;
                case Check:
                    // The check runs from a point lineWidth in from the left at 4/7 of the height,
                    // down to the bottom at 3/7 of the width, then up to lineWidth in from the
                    // right at 1/6 of the height. For a 21 by 21 box at 0,0 the points are (3,12),
                    // (9,21) and (18,3.5).
                    AddLine(builder, 3,
                        adjustedX + lineWidth, adjustedY + adjustedHeight / 7f * 4f,
                        adjustedX + adjustedWidth / 7f * 3f, adjustedY + adjustedHeight);
                    AddLine(builder, 4,
                        adjustedX + adjustedWidth / 7f * 3f, adjustedY + adjustedHeight,
                        adjustedX + adjustedWidth - lineWidth, adjustedY + adjustedHeight / 6f);
                    break;
                case Filled:
                    // Ellipses are centred at 50% of the svg rather than at adjustedX and
                    // adjustedY, so Align does not move them. Each radius is floored at 1, so a
                    // tiny or negative box still draws.
                    AddEllipse(builder, 5, Math.Max(adjustedWidth / 2f, 1f), Math.Max(adjustedHeight / 2f, 1f));
                    break;
                default:
                    // The outline radius is inset by lineWidth; e.g. a box 20 wide gives rx 10 - 3
                    // = 7.
                    AddEllipse(builder, 6, Math.Max(adjustedWidth / 2f - lineWidth, 1f), Math.Max(adjustedHeight / 2f - lineWidth, 1f));
                    break;
            }

            builder.CloseElement();
        }

        private void AddLine(RenderTreeBuilder builder, int sequence, float x1, float y1, float x2, float y2)
        {
            // The region gives each shape its own sequence scope, so the two AddLine calls, which
            // both reuse 0 to 5 inside, are diffed separately.
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "line");
            builder.AddAttribute(1, "x1", x1.ToInvariantCultureString());
            builder.AddAttribute(2, "y1", y1.ToInvariantCultureString());
            builder.AddAttribute(3, "x2", x2.ToInvariantCultureString());
            builder.AddAttribute(4, "y2", y2.ToInvariantCultureString());
            builder.AddAttribute(5, "style", style);
            builder.CloseElement();
            builder.CloseRegion();
        }

        private void AddEllipse(RenderTreeBuilder builder, int sequence, float radiusX, float radiusY)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "ellipse");
            builder.AddAttribute(1, "cx", "50%");
            builder.AddAttribute(2, "cy", "50%");
            builder.AddAttribute(3, "rx", radiusX.ToInvariantCultureString());
            builder.AddAttribute(4, "ry", radiusY.ToInvariantCultureString());
            builder.AddAttribute(5, "style", style);
            builder.CloseElement();
            builder.CloseRegion();
        }

        protected override void OnParametersSet()
        {
            style = $"stroke-opacity:{GetOpacity(ForegroundColor).ToInvariantCultureString()};stroke-width:{lineWidth};";

            // Filled shapes paint the colour as a fill with its opacity and no stroke; every other
            // type strokes the colour and leaves the fill transparent.
            if (DisplayType == Filled)
                style += $"stroke:none;fill:#{RGBATo6DigitHex(ForegroundColor)};fill-opacity:{GetOpacity(ForegroundColor).ToInvariantCultureString()};";
            else
                style += "stroke:#" + RGBATo6DigitHex(ForegroundColor) + ";fill:transparent;";

            adjustedWidth = this.Width;
            adjustedHeight = this.Height;
            adjustedX = 0;
            adjustedY = 0;

            // Padding only shrinks the box; it is not used as an offset further down.
            adjustedWidth -= Padding.Right + Padding.Left;
            adjustedHeight -= Padding.Top + Padding.Bottom;

            if (MaxSize != null)
            {
                // Caps each side at MaxSize; e.g. a 30 by 20 box with MaxSize 16 becomes 16 by 16.
                adjustedWidth = adjustedWidth > MaxSize ? (int)MaxSize : adjustedWidth;
                adjustedHeight = adjustedHeight > MaxSize ? (int)MaxSize : adjustedHeight;
            }

            if (DisplayType != Rectangle && DisplayType != Filled)
            {
                // The line shapes and the outlined ellipse use a square of the smaller side, so a
                // 30 by 20 box becomes 20 by 20.
                adjustedWidth = adjustedWidth > adjustedHeight ? adjustedHeight : adjustedWidth;
                adjustedHeight = adjustedHeight > adjustedWidth ? adjustedWidth : adjustedHeight;
            }

            // Centres the box vertically within the full Height: Height 30 and a box of 20 give y
            // 5.
            adjustedY = (this.Height / 2) - (adjustedHeight / 2);

            string alignment = !string.IsNullOrEmpty(Align) ? Align.ToLower() : "left";

            // With Width 40 and a box of 20, center gives x 10 and right gives x 20; a left, null,
            // empty or unknown Align keeps x at 0.
            switch (alignment)
            {
                case "center":
                    adjustedX = (Width / 2) - (adjustedWidth / 2);
                    break;
                case "right":
                    adjustedX = Width - adjustedWidth;
                    break;
                case "left":
                default:
                    break;
            }
        }
    }
}
