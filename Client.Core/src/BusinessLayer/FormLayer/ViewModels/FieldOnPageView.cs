/*
 * Presents one field as positioned on a page. It copies the scaled position and padding from its
 * FieldPositionViewModel at construction and passes font, tab-order and focus settings through
 * from that model. Background and foreground colors are recomputed from the field state,
 * required-field status, value and position colors. After base.Initialize parses the value,
 * Initialize subscribes to both view models and to OnValueChanged, and Dispose removes the two
 * PropertyChanged subscriptions. Moving to the next field is handed to the function given at
 * construction.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using Client.Core.BusinessLayer.FormLayer.ValuesTypes;
using Client.Core.Helpers;
using static Client.Core.Helpers.Colors;
using Client.Core.ViewModels;
using Client.Core.ServiceAccessLayer;
using static Client.Core.Helpers.Services;
using DrabeRia.Common.Contracts.Shared.Types;

namespace Client.Core.BusinessLayer.FormLayer.ViewModels
{
    // Itial Implementation of a combined FieldPosition + FieldValue object.   For the screen view,
    // all of these fields for a page are individual objects that exist for each field,tab index, and
    // checkbox item.   We may find reasons to break up this combined FieldOnPageView back into individual
    // FieldPosition + FieldValue objects. 
    //
    // This was combined to reduce complexity, lower memory usage, and allow grouping field values, tab index, and checkbox items
    // together into more complex objects.
    public class FieldOnPageView : FieldView
    {
        /// <summary>
        /// Called with this view and the requested NextFieldType; when it is null, GetNextField
        /// returns null.
        /// </summary>
        Func<FieldOnPageView, NextFieldType, FieldOnPageView> getNextField;

        public FieldPositionViewModel FieldPositionViewModel { get; private set; }

        /// <summary>
        /// Raised only when UpdateBackgroundColor reports that the color actually changed.
        /// </summary>
        public Action OnBackgroundColorChanged;
        /// <summary>
        /// Raised on every Color change of the position model, whether or not the computed color
        /// differs.
        /// </summary>
        public Action OnForegroundColorChanged;

        //
        // UI View Specific Properties (merged from FieldViewModel and FormViewModel)
        //
        public Rgba FocusColor { get; private set; }
        /// <summary>
        /// Written only by UpdateBackgroundColor, which is first called from the constructor.
        /// </summary>
        public Rgba BackgroundColor { get; private set; }

        public string FontName => FieldPositionViewModel.FontName;
        /// <summary>
        /// Falls back to 12 when the position model has no scaled font size.
        /// </summary>
        public float FontSize => FieldPositionViewModel.ScaledFontSize ?? 12;
        public float? LineHeight => FieldPositionViewModel.ScaledLineHeight;
        public override string Alignment => FieldPositionViewModel.Align ?? "Left";

        public float ScaleRatio => FieldPositionViewModel.ScaleRatio;

        /// <summary>
        /// Falls back to 1 when the position model has no display type.
        /// </summary>
        public int DisplayType => FieldPositionViewModel.DisplayType ?? 1;

        public ThicknessF Padding { get; private set; }
        public RectF Position { get; private set; }

        public override string Name => FieldPositionViewModel.Field.Name;

        /// <summary>
        /// A null Visible flag on the position model counts as visible.
        /// </summary>
        public override bool IsVisible => FieldPositionViewModel.Visible ?? true;

        public bool? WrapText => FieldPositionViewModel.WrapText;

        public int? TabIndex => FieldPositionViewModel.TabIndex;

        public int? ReturnIndex => FieldPositionViewModel.ReturnIndex;


        public Action MoveFocusToPreviousTabField => FieldPositionViewModel.MoveFocusToPreviousTabField;
        public Action MoveFocusToNextTabField => FieldPositionViewModel.MoveFocusToNextTabField;
        public Action MoveFocusToNextEnterField => FieldPositionViewModel.MoveFocusToNextEnterField;
        /// <summary>
        /// The setter writes through to the position model, so the focus action is shared with
        /// anything else that holds that model.
        /// </summary>
        public Action SetFocus { get => FieldPositionViewModel.SetFocus; set => FieldPositionViewModel.SetFocus = value; }

        public bool IsChecked
        {
            get
            {
                // A single checkbox reports its own flag and treats null as unchecked. A checkbox
                // group looks up this position's ItemId, which must have a value and be present in
                // the dictionary, or the lookup throws.
                if (Value is CheckboxValue)
                {
                    return ((Value as CheckboxValue)?.IsChecked).GetValueOrDefault();
                }
                else if( Value is CheckboxGroupValue)
                {
                    var cbVal = (Value as CheckboxGroupValue);
                    var itemId = FieldPositionViewModel.ItemId.Value;
                    return cbVal.IsCheckedDictionary[itemId].GetValueOrDefault();
                }
                // Any other value type, or a Value still null before Initialize, reads as
                // unchecked.
                return false;
            }
        }

        public FieldOnPageView(FieldPositionViewModel fieldPositionViewModel, FieldValueViewModel fieldValueViewModel, Func<FieldOnPageView, NextFieldType, FieldOnPageView> getNextField = null)
            : base(fieldValueViewModel)
        {
            if (fieldPositionViewModel == null)
            {
                throw new ArgumentNullException(nameof(fieldPositionViewModel));
            }

            this.getNextField = getNextField;
            this.FieldPositionViewModel = fieldPositionViewModel;

            // Position is copied once here, so later changes to the scaled coordinates on the
            // position model are not reflected.
            this.Position = new RectF
            {
                H = fieldPositionViewModel.ScaledH,
                W = fieldPositionViewModel.ScaledW,
                X = fieldPositionViewModel.ScaledX,
                Y = fieldPositionViewModel.ScaledY
            };

            // Negative padding is clamped to zero on each side: a left padding of -3 becomes 0,
            // while 4 stays 4.
            this.Padding = new ThicknessF
            {
                Bottom = FieldPositionViewModel.PaddingValues.PaddingBottom > 0
                    ? FieldPositionViewModel.PaddingValues.PaddingBottom
                    : 0,
                Left = FieldPositionViewModel.PaddingValues.PaddingLeft > 0
                    ? FieldPositionViewModel.PaddingValues.PaddingLeft
                    : 0,
                Right = FieldPositionViewModel.PaddingValues.PaddingRight > 0
                    ? FieldPositionViewModel.PaddingValues.PaddingRight
                    : 0,
                Top = FieldPositionViewModel.PaddingValues.PaddingTop > 0
                    ? FieldPositionViewModel.PaddingValues.PaddingTop
                    : 0,
            };

            // Computed before any subscription exists, so the initial color raises no change
            // callback.
            this.UpdateBackgroundColor();
            this.ForegroundColor = Colors.HexToRGBA(FieldPositionViewModel.Color);
            // Without its own focus color, the field uses its background color with the same 179
            // argument that background colors get.
            this.FocusColor = Colors.HexToRGBA(FieldPositionViewModel.FocusColor ?? FieldPositionViewModel.BackgroundColor, 179);
        }

        public override async Task Initialize()
        {
            await base.Initialize();

            FieldPositionViewModel.PropertyChanged += FieldPositionViewModel_PropertyChanged;
            FieldValueViewModel.PropertyChanged += FieldValueViewModel_PropertyChanged;

            // Lets the background be recomputed each time the base class reparses the value.
            this.OnValueChanged += ValueChanged;
        }

        /// <summary>
        /// Passes null to ValueTypeBase.SetValue. For a checkbox group it instead sends only this
        /// position's item with a null checked state, leaving the other items out of the update.
        /// </summary>
        public async Task SetValue()
        {
            if( this.FieldType == FieldType.CheckBoxGroup)
            {
                await SetCheckedForCheckBoxGroup(FieldPositionViewModel.ItemId.Value, default(bool?));
            }
            else
            {
                await ValueTypeBase.SetValue(null, FieldValueViewModel);
            }
        }

        void UpdateForegroundColor()
        {
            // Any state other than Enabled gives an all-zero Rgba instead of the position's color.
            if (FieldValueViewModel.FieldState == FieldStates.Enabled)
            {
                ForegroundColor = Colors.HexToRGBA(FieldPositionViewModel.Color);
            }
            else
            {
                ForegroundColor = new Rgba(0, 0, 0, 0);
            }
        }

        /// <summary>
        /// Returns true only when the computed color differs from the current one. A field that is
        /// not Enabled gets an all-zero Rgba. An Enabled field that is missing a required value
        /// uses the template's required color when the template defines one. Otherwise the
        /// position's own background is used.
        /// </summary>
        private bool UpdateBackgroundColor()
        {
            Rgba newBackgroundColor = null;

            if (FieldValueViewModel.FieldState == FieldStates.Enabled)
            {
                if (!String.IsNullOrEmpty(FieldValueViewModel.ParentForm.Template.RequiredBackgroundColor) && FieldValueViewModel.IsMissingRequiredField)
                {
                    newBackgroundColor = Colors.HexToRGBA(FieldValueViewModel.ParentForm.Template.RequiredBackgroundColor, 179);
                }
                else
                {
                    newBackgroundColor = Colors.HexToRGBA(FieldPositionViewModel.BackgroundColor, 179);
                }
            }
            else
            {
                newBackgroundColor = new Rgba(0, 0, 0, 0);
            }

            if (!newBackgroundColor.Equals(this.BackgroundColor))
            {
                this.BackgroundColor = newBackgroundColor;

                return true;
            }
            return false;
        }

        /// <summary>
        /// Translates position-model property changes into this view's callbacks; other property
        /// names are ignored.
        /// </summary>
        private void FieldPositionViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(FieldPositionViewModel.BackgroundColor))
            {
                if (this.UpdateBackgroundColor())
                    OnBackgroundColorChanged?.Invoke();
            }
            else if (e.PropertyName == nameof(FieldPositionViewModel.Visible))
            {
                OnIsVisibleChanged?.Invoke();
            }
            else if (e.PropertyName == nameof(FieldPositionViewModel.Color))
            {
                UpdateForegroundColor();
                OnForegroundColorChanged?.Invoke();
            }
        }

        /// <summary>
        /// Only IsMissingRequiredField matters here, since it decides between the required color
        /// and the normal background.
        /// </summary>
        private void FieldValueViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(FieldValueViewModel.IsMissingRequiredField))
            {
                if (UpdateBackgroundColor())
                {
                    OnBackgroundColorChanged?.Invoke();
                }
            }
        }

        /// <summary>
        /// Called by the base class before OnIsLockedChanged, so listeners of that callback already
        /// see the updated background.
        /// </summary>
        protected override void OnFieldStateChanged()
        {
            if (this.UpdateBackgroundColor())
                OnBackgroundColorChanged?.Invoke();
        }

        protected void ValueChanged()
        {
            if (this.UpdateBackgroundColor())
            {
                OnBackgroundColorChanged?.Invoke();
            }
        }

        public FieldOnPageView GetNextField(NextFieldType nextFieldType)
        {
            if (getNextField == null)
                return null;

            return this.getNextField(this, nextFieldType);
        }

        /// <summary>
        /// Fulfils the base navigation contract through the supplied delegate.
        /// </summary>
        public override FieldView GetNextFieldView(NextFieldType nextFieldType)
        {
            return GetNextField(nextFieldType);
        }

        /// <summary>
        /// Unsubscribes this class's handlers first, then lets the base class remove its own.
        /// </summary>
        public override void Dispose()
        {
            FieldPositionViewModel.PropertyChanged -= FieldPositionViewModel_PropertyChanged;

            FieldValueViewModel.PropertyChanged -= FieldValueViewModel_PropertyChanged;

            base.Dispose();
        }
    }
}
