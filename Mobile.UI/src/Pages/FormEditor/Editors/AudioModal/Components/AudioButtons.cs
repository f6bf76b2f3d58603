using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;

namespace Mobile.UI.Pages.FormEditor.Editors.AudioModal.Components
{
    /// <summary>
    /// Icon of one audio control. The click is handled by the wrapper the audio modal puts around
    /// it, so the button itself only draws its icon.
    /// </summary>
    public abstract class AudioButton : ComponentBase
    {
        /// <summary>
        /// Passed to MudIcon as its Icon. The subclasses all use the Material filled set.
        /// </summary>
        protected abstract string Icon { get; }

        /// <summary>
        /// Appended after audio-button in the class attribute, so RecordButton renders class
        /// "audio-button record".
        /// </summary>
        protected abstract string CssClass { get; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "button");
            builder.AddAttribute(1, "class", "audio-button " + CssClass);
            // Without type button, a button inside a form defaults to submit, and a press would
            // submit that form.
            builder.AddAttribute(2, "type", "button");
            builder.OpenComponent<MudIcon>(3);
            builder.AddAttribute(4, "Icon", Icon);
            builder.CloseComponent();
            builder.CloseElement();
        }
    }

    /// <summary>
    /// The subclasses differ only in icon and CSS class. None adds a click handler of its own.
    /// </summary>
    public class RecordButton : AudioButton
    {
        protected override string Icon => Icons.Material.Filled.Mic;
        protected override string CssClass => "record";
    }

    public class StopRecordingButton : AudioButton
    {
        protected override string Icon => Icons.Material.Filled.Stop;
        protected override string CssClass => "stop-recording";
    }

    public class PlayButton : AudioButton
    {
        protected override string Icon => Icons.Material.Filled.PlayArrow;
        protected override string CssClass => "play";
    }

    public class PausePlayButton : AudioButton
    {
        protected override string Icon => Icons.Material.Filled.Pause;
        protected override string CssClass => "pause";
    }

    public class RewindButton : AudioButton
    {
        protected override string Icon => Icons.Material.Filled.FastRewind;
        protected override string CssClass => "rewind";
    }

    public class FastForwardButton : AudioButton
    {
        protected override string Icon => Icons.Material.Filled.FastForward;
        protected override string CssClass => "fast-forward";
    }

    public class DownloadFileButton : AudioButton
    {
        protected override string Icon => Icons.Material.Filled.Download;
        protected override string CssClass => "download";
    }
}
