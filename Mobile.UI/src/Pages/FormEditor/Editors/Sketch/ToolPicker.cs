using System;
using System.Collections.Generic;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Client.Core.ViewModels.Helpers;

namespace Mobile.UI.Pages.FormEditor.Editors.Sketch
{
    /// <summary>
    /// List of the drawing tools shown in the tool popover; the current tool is marked selected
    /// and a press reports the chosen tool through SetTool.
    /// </summary>
    public class ToolPicker : ComponentBase
    {
        /// <summary>
        /// Buttons appear in this order. A tool missing from this list cannot be picked here, and
        /// if it is the current tool, no button shows as selected.
        /// </summary>
        static readonly List<(SketchV2Helper.SketchTool Tool, string Icon)> Tools = new()
        {
            (SketchV2Helper.SketchTool.FREEDRAW, SketchIcons.Pencil),
            (SketchV2Helper.SketchTool.HIGHLIGHT, SketchIcons.Highlighter),
            (SketchV2Helper.SketchTool.TEXT, SketchIcons.Text),
            (SketchV2Helper.SketchTool.FILL, SketchIcons.FillColor),
            (SketchV2Helper.SketchTool.ARROW, SketchIcons.Arrow),
            (SketchV2Helper.SketchTool.LINE, SketchIcons.Line),
            (SketchV2Helper.SketchTool.CIRCLE, SketchIcons.Circle),
            (SketchV2Helper.SketchTool.RECTANGLE, SketchIcons.Rectangle),
            (SketchV2Helper.SketchTool.TRIANGLE, SketchIcons.Triangle),
        };

        [Parameter]
        public SketchV2Helper.SketchTool Tool { get; set; }

        [Parameter]
        public Action<SketchV2Helper.SketchTool>? SetTool { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tool-picker-content");
            foreach (var (tool, icon) in Tools)
            {
                // Every button reuses sequence numbers 2 to 5, so with no key the diff matches
                // buttons by position while Tools keeps its order.
                builder.OpenElement(2, "button");
                builder.AddAttribute(3, "class", "tool-button" + (tool == Tool ? " selected" : ""));
                // foreach gives each iteration its own tool variable, so each button reports its
                // own tool. When SetTool is null, a press does nothing.
                builder.AddAttribute(4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SetTool?.Invoke(tool)));
                // The icon is inserted as raw markup, not escaped text, so SketchIcons entries
                // must be well-formed markup.
                builder.AddMarkupContent(5, icon);
                builder.CloseElement();
            }
            builder.CloseElement();
        }
    }
}
