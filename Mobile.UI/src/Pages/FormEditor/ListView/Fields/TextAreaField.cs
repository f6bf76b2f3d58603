using System;
using Client.Core.BusinessLayer.FormLayer.ValuesTypes;
using Client.Core.BusinessLayer.FormLayer.ViewModels;
using Client.Core.Helpers;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Mobile.UI.Pages.FormEditor.ListView.Fields
{
    /// <summary>
    /// Multi-line text input. It shows a few lines, or all of its text while the position view is
    /// expanded; typing only updates InputValue and the value is saved on focus out.
    /// </summary>
    public class TextAreaField : ComponentBase, IDisposable
    {
        //Parameters
        [Parameter]
        public FieldOnSectionView FieldView { get; set; } = null!;

        /// <summary>
        /// When true, the textarea grows to show every line. Otherwise it stays at three rows.
        /// </summary>
        [Parameter]
        public bool IsExpanded { get; set; }

        //Properties
        string InputValue { get; set; }

        //Layout
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "textarea");
            builder.AddAttribute(1, "class", "field-value-textarea" + (IsExpanded ? " expanded" : ""));
            builder.AddAttribute(2, "onfocusout", EventCallback.Factory.Create<FocusEventArgs>(this, OnBlur));
            // Blazor leaves out a boolean attribute that is false, so an unlocked field gets no
            // readonly attribute.
            builder.AddAttribute(3, "readonly", this.FieldView.IsLocked);
            builder.AddAttribute(4, "maxlength", this.FieldView.CharacterLimit);
            // Rows count the lines split on newline, with three as the floor: "a\nb\nc\nd" gives 4
            // rows, and one line gives 3. Wrapped lines are not counted.
            builder.AddAttribute(5, "rows", IsExpanded ? Math.Max(3, InputValue.Split('\n').Length) : 3);
            builder.AddAttribute(6, "value", BindConverter.FormatValue(InputValue));
            builder.AddAttribute(7, "oninput", EventCallback.Factory.CreateBinder(this, (string value) => InputValue = value, InputValue));
            // The browser changes value itself as the user types. This tells the renderer so, and
            // it keeps its copy in step with the typed text.
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
        }

        //Standard Methods
        protected override void OnInitialized()
        {
            this.FieldView.OnValueChanged += OnValueChanged;
            this.FieldView.OnIsLockedChanged += StateHasChangedUIThread;

            ApplyValue();
        }

        private void OnValueChanged()
        {
            Threads.InvokeToUIThread(() =>
            {
                // Replaces InputValue, so text that was typed but not yet saved is lost when the
                // value changes elsewhere.
                ApplyValue();
                StateHasChanged();
            });
        }

        protected void StateHasChangedUIThread()
        {
            Threads.InvokeToUIThread(() => StateHasChanged());
        }

        //Helper Methods
        protected void ApplyValue()
        {
            // A null value, or one that is not a StringValue, gives empty text, so the Split in
            // the row count never sees null.
            InputValue = (this.FieldView.Value as StringValue)?.DisplayText ?? "";
        }

        private void OnBlur(FocusEventArgs e)
        {
            // A locked field is never saved, even if text was typed before it became locked.
            if (this.FieldView.IsLocked)
            {
                return;
            }

            // Saves on every focus out, as a new StringValue, even when the text did not change.
            // The handler does not wait for the save.
            Threads.InvokeToWorkerThread(async () => await this.FieldView.SetValue(new StringValue(InputValue)));
        }

        public void Dispose()
        {
            this.FieldView.OnValueChanged -= OnValueChanged;
            this.FieldView.OnIsLockedChanged -= StateHasChangedUIThread;
        }
    }
}
