/*
 * Serves as the abstract base for a field's on-screen view over a FieldValueViewModel. Initialize
 * parses the raw value into a ValueTypeBase and subscribes to the view model and its field. Later
 * Value and FieldState changes reparse the value or run the state hook, then raise the matching
 * callback. Subclasses supply visibility, alignment and next-field navigation and can react to
 * state changes through OnFieldStateChanged. Value stays null until Initialize has been awaited,
 * and Dispose removes the two subscriptions Initialize added.
 */
using DrabeRia.Common.Contracts.Shared.Types;
using Client.Core.BusinessLayer.FormLayer.ValuesTypes;
using static Client.Core.Helpers.Colors;
using Client.Core.ViewModels;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using Client.Core.ServiceAccessLayer;

namespace Client.Core.BusinessLayer.FormLayer.ViewModels
{
    public abstract class FieldView : IDisposable
    {
        public Action OnIsLockedChanged;
        public Action OnIsVisibleChanged;
        public Action OnBorderColorChanged;
        public Action OnValueChanged;
        public Action OnIsRequiredChanged;

        public abstract bool IsVisible { get; }
        public abstract string Alignment { get; }

        public abstract FieldView GetNextFieldView(NextFieldType nextFieldType);
        public FieldValueViewModel FieldValueViewModel { get; private set; }

        /// <summary>
        /// Null until Initialize; afterwards it is replaced whenever the view model's Value
        /// changes.
        /// </summary>
        public ValueTypeBase Value { get; private set; }

        public FieldType FieldType => this.FieldValueViewModel.Field.Type;

        public bool IsLocked
        {
            get
            {
                // Only Disabled counts as locked; other non-Enabled states are not locked.
                return FieldValueViewModel.FieldState == FieldStates.Disabled;
            }
        }

        public virtual string Name => this.FieldValueViewModel.Field.DisplayName;
        public virtual string Description => this.FieldValueViewModel.Field.Description;
        public bool IsRequired => FieldValueViewModel.Field.Required.GetValueOrDefault();
        public virtual int? CharacterLimit => this.FieldValueViewModel.Field.CharacterLimit;
        public bool UseCurrent => this.FieldValueViewModel.Field.UseCurrent.GetValueOrDefault();
        /// <summary>
        /// True only when the field is set to use the current value and no raw value exists yet,
        /// null or empty.
        /// </summary>
        public bool ShouldUseCurrent => UseCurrent && string.IsNullOrEmpty(FieldValueViewModel.Value);
        public Rgba ForegroundColor { get; set; }

        public KeyboardType Keyboard
        {
            get 
            {
                // The comparison ignores case; a null or any other keyboard string gives Alpha.
                return (this.FieldValueViewModel.Field.Keyboard?.ToLower() == "numeric") ? KeyboardType.Numeric : KeyboardType.Alpha;
            }
        }

        public FieldView(FieldValueViewModel fieldValueViewModel)
        {
            if (fieldValueViewModel == null)
            {
                throw new ArgumentNullException("FieldValueViewModel.Field");
            }

            if (fieldValueViewModel.Field == null)
            {
                throw new ArgumentNullException("FieldValueViewModel.Field");
            }

            this.FieldValueViewModel = fieldValueViewModel;
        }

        public virtual async Task Initialize()
        {
            // Parsing happens before the subscriptions, so no value-change handler can run while
            // Value is still unset.
            this.Value = await ValueTypeBase.ParseValue(FieldValueViewModel);

            this.FieldValueViewModel.PropertyChanged += FieldValueViewModel_PropertyChanged;
            this.FieldValueViewModel.Field.PropertyChanged += Field_PropertyChanged;
        }

        private void Field_PropertyChanged( object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(Client.Core.ViewModels.Field.Required))
            {
                this.OnIsRequiredChanged?.Invoke();
            }
        }

        public async Task SetValue(ValueTypeBase value)
        {
            // Value itself is not assigned here; it is refreshed when the view model raises its
            // Value change.
            await ValueTypeBase.SetValue(value, FieldValueViewModel);
        }

        /// <summary>
        /// Other field types are logged and ignored. The sent value contains only the one item,
        /// with a null isChecked passed through unchanged.
        /// </summary>
        public async Task SetCheckedForCheckBoxGroup(Guid itemId, bool? isChecked)
        {
            if (this.FieldValueViewModel.Field.Type != FieldType.CheckBoxGroup)
            {
                Logger.Log(LogLevel.Error, $"SetCheckedForCheckBoxGroup() is for FieldType.CheckBoxGroup only.  Field {this.Name} id={this.FieldValueViewModel.FieldId}");
                return;
            }

            var cbgv = new CheckboxGroupValue();
            cbgv.IsCheckedDictionary = new Dictionary<Guid, bool?>();
            cbgv.IsCheckedDictionary.Add(itemId, isChecked);

            await SetValue(cbgv);
        }

        /// <summary>
        /// Async void because it is an event handler. OnValueChanged fires only after the reparse
        /// finishes, and the state hook runs before OnIsLockedChanged.
        /// </summary>
        private async void FieldValueViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(FieldValueViewModel.FieldState))
            {
                this.OnFieldStateChanged();

                this.OnIsLockedChanged?.Invoke();
            }
            else if (e.PropertyName == nameof(FieldValueViewModel.Value))
            {
                this.Value = await ValueTypeBase.ParseValue(FieldValueViewModel);
                this.OnValueChanged?.Invoke();
            }
        }

        /// <summary>
        /// No-op by default; subclasses override it to react before OnIsLockedChanged is raised.
        /// </summary>
        protected virtual void OnFieldStateChanged()
        {
        }

        /// <summary>
        /// Removes the handlers added in Initialize; subclasses call this after removing their own.
        /// </summary>
        public virtual void Dispose()
        {
            FieldValueViewModel.PropertyChanged -= FieldValueViewModel_PropertyChanged;

            FieldValueViewModel.Field.PropertyChanged -= Field_PropertyChanged;
        }
    }
}
