/*
 * Draws one line of SVG text placed by Align within a padded width. OnParametersSet turns
 * ForegroundColor into a hex fill and an opacity, picks the horizontal offset and the text-anchor,
 * and builds the font style and a vertical shift. BuildRenderTree only writes these cached values
 * onto the text element, which sits at y 50%.
 */
using Client.Core.Helpers;
using static Client.Core.Helpers.Colors;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Mobile.UI.Common;

namespace Mobile.UI.Components.SVG
{
    public class Label : ComponentBase
    {
        [Parameter]
        public string Text { get; set; }

        [Parameter]
        public string Align { get; set; }

        [Parameter]
        public ThicknessF Padding { get; set; }

        [Parameter]
        public float Width { get; set; }

        [Parameter]
        public float FontSize { get; set; }

        [Parameter]
        public string FontName { get; set; }

        [Parameter]
        public string FontStyle { get; set; }

        [Parameter]
        public Rgba ForegroundColor { get; set; }

        private double dx;
        private double dy;
        private string style;
        private string textAnchor;

        private string foregroundColor;
        private float foregroundColorOpacity;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "svg");
            builder.OpenElement(1, "text");
            builder.AddAttribute(2, "dx", dx.ToInvariantCultureString());
            builder.AddAttribute(3, "dy", dy.ToInvariantCultureString());
            builder.AddAttribute(4, "y", "50%");
            builder.AddAttribute(5, "style", style);
            builder.AddAttribute(6, "text-anchor", textAnchor);
            builder.AddAttribute(7, "fill", foregroundColor);
            builder.AddAttribute(8, "fill-opacity", foregroundColorOpacity.ToInvariantCultureString());
            builder.AddContent(9, Text);
            builder.CloseElement();
            builder.CloseElement();
        }

        protected override void OnParametersSet()
        {
            foregroundColor = $"#{RGBATo6DigitHex(ForegroundColor)}";
            foregroundColorOpacity = (float)GetOpacity(ForegroundColor);

            // The width inside the padding, used only by the center and right cases.
            double adjustedW = Width - Padding.Left - Padding.Right;

            textAnchor = "start";

            switch (!string.IsNullOrEmpty(Align) ? Align.ToLower() : "left")
            {
                case "center":
                    // Center and right offsets are measured from 0, not from Padding.Left. Width
                    // 100 with Left 10 and Right 4 gives an adjustedW of 86, so center puts the
                    // middle of the text at 43 and right puts its end at 86.
                    dx = adjustedW / 2f;
                    textAnchor = "middle";
                    break;
                case "right":
                    dx = adjustedW;
                    textAnchor = "end";
                    break;
                case "left":
                default:
                    // The left case places the text at the left padding; e.g. Width 100,
                    // Left 10, Right 4 gives dx 10.
                    dx = Padding.Left;
                    textAnchor = "start";
                    break;
            }

            style = $"font-family:{FontName};font-size:{FontSize.ToInvariantCultureString()}px;font-style:{FontStyle};";

            // Moves the baseline down from the 50% line by 0.35 of the font size, so the glyphs
            // sit roughly around the middle; FontSize 20 gives dy 7.
            dy = FontSize * 0.35;
        }
    }
}
