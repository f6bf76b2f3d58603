/*
 * Keeps a local copy of the Size parameter. Each change made through SketchSize is stored locally
 * and then passed to the parent through SetSize, which must be set.
 */
using Microsoft.AspNetCore.Components;

namespace Mobile.UI.Pages.FormEditor.Editors.Sketch;

public partial class SizePicker
{
    [Parameter]
    public int Size { get; set; }

    [Parameter]
    public Action<int>? SetSize { get; set; }

    int _size;

    protected override void OnParametersSet()
    {
        _size = Size;
    }

    private int SketchSize
    {
        get => _size;
        set
        {
            _size = value;
            SetSize!.Invoke(value);
        }
    }
}
