/*
 * Places one field on a form page and computes its geometry and its checked and GPS state for
 * display. The field is resolved lazily from Context by FieldId, and Align, padding,
 * SavePropertyValue and ToString dereference it, so Context or Field must be set first. Geometry
 * is stored unscaled and multiplied by ScaleRatio for display; GeneratePaddingValues computes both
 * padded rectangles together and caches them. Calculator results arrive through SavePropertyValue,
 * are applied here and forwarded to each table cell position, and change events are also passed to
 * FrameworkPropertyOverrides. Focus movement goes through Action fields that the view supplies.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DrabeRia.Calculator;
using DrabeRia.Common.Contracts.Shared.Types;
using Client.Core.BusinessLayer;
using Client.Core.BusinessLayer.Calculation;
using System.ComponentModel;
using Client.Core.ViewModels.ControlFieldValues;
using Client.Core.DataLayer;
using Client.Core.Helpers;
using Client.Core.ServiceAccessLayer;

namespace Client.Core.ViewModels
{
    public class FieldPositionViewModel : FieldPositionDef, INeedsContext, IMobileCalculable, INotifyPropertyChanged
    {
        // ReSharper disable once InconsistentNaming
        private Field _field;
        /// <summary>
        /// Cell positions of a table field; SavePropertyValue forwards every update to them.
        /// </summary>
        public List<TableFieldPositionViewModel> TablePositions { get; set; }

        public Field Field
        {
            get
            {
                // Cached once found; retried on each read while the entry is missing or not a
                // Field.
                if (_field == null && Context != null && Context.ContainsKey(FieldId) && Context[FieldId] is Field)
                {
                    _field = Context[FieldId] as Field;
                }
                return _field;
            }
            set { _field = value; }
        }

        public FieldValueViewModel FieldValue { get; set; }

        public string Name
        {
            get { return this.Id.ToString(); }
        }
        public string PropertyName { get; set; }

        /// <summary>
        /// Saves only when a Database service is registered and path is non-null, storing the file
        /// under FormId and returning its attachment id; otherwise returns an empty string.
        /// </summary>
        public string SaveImage(string path, Dictionary<string, string> metadata = null, string originalFileId = null)
        {
            Database database = Services.Get<Database>();
            if (database != null && path != null)
            {
                Logger.Log(LogLevel.Error, $"Trying to save a file.  Database or path is null: Client.Core.ViewModels.FieldPositionViewModel: SaveImage()");
                return database.SaveFile(path, FormId, null, metadata, originalFileId).AttachmentId;
            }
            return "";
        }

        /// <summary>
        /// An explicit LineHeight wins; otherwise the result is the larger of 110% of FontSize
        /// rounded up and FontSize plus 2, e.g. 12 gives max(14, 14) = 14 and 5 gives max(6, 7) =
        /// 7. Null when neither is set.
        /// </summary>
        public float? CalculatedLineHeight
        {
            get
            {
                if (this.LineHeight == null)
                {
                    if (this.FontSize == null)
                    {
                        return null;
                    }
                    else
                    {
                        return (float)Math.Max(Math.Ceiling(FontSize.Value * 1.1), FontSize.Value + 2);
                    }
                }
                else
                {
                    return (float)this.LineHeight;
                }
            }
        }

        #region Scaled properties
        /// <summary>
        /// Scale ratio of the view of the form to the size on the form when loaded into the fill window currently.
        /// It is the real time ratio of the view size of the form displayed on the iPad to the form that was laid out
        /// on the template designer.
        /// </summary>
        public float ScaleRatio { get; set; }
        /// <summary>
        /// ScaleRatio defaults to 0, so every scaled value is zero until it is set; the nullable
        /// ones stay null when their source is null.
        /// </summary>
        public float ScaledX => X * ScaleRatio;
        public float ScaledY => Y * ScaleRatio;
        public float ScaledW => W * ScaleRatio;
        public float ScaledH => H * ScaleRatio;
        public float? ScaledFontSize => FontSize * ScaleRatio;
        public float? ScaledLineHeight => CalculatedLineHeight * ScaleRatio;
        #endregion

        public int? ReturnIndex { get; internal set; }

        /// <summary>
        /// A blank stored alignment defaults to "center" for check boxes and "left" otherwise; the
        /// getter reads Field, so it must be resolvable.
        /// </summary>
        public override string Align
        {
            get
            {
                if (!String.IsNullOrEmpty(base.Align))
                {
                    return base.Align;
                }

                if (this.Field.Type == FieldType.CheckBox)
                {
                    return "center";
                }
                return "left";
            }
            set
            {
                base.Align = value;
            }
        }

        /// <summary>
        /// Inner content rectangle relative to the position's own origin, plus the gap left on each
        /// side of it.
        /// </summary>
        public class PaddingValuesDef
        {
            public float X;
            public float Y;
            public float W;
            public float H;

            public float PaddingTop;
            public float PaddingRight;
            public float PaddingBottom;
            public float PaddingLeft;
        }

        /// <summary>
        /// Computed on first read together with UnscaledPaddingValues and then cached, so later
        /// changes to ScaleRatio, size or padding are not reflected.
        /// </summary>
        public virtual PaddingValuesDef PaddingValues
        {
            get
            {
                if (_paddingValues == null)
                {
                    GeneratePaddingValues();
                }
                return _paddingValues;
            }
        }

        public PaddingValuesDef UnscaledPaddingValues
        {
            get
            {
                if (_unscaledPaddingValues == null)
                {
                    GeneratePaddingValues();
                }
                return _unscaledPaddingValues;
            }
        }


        PaddingValuesDef _unscaledPaddingValues;
        PaddingValuesDef _paddingValues;
        /// <summary>
        /// Example: Padding 4, W 100, H 40, a centred check box with DisplayType not 4 or 5.
        /// Padding gives x 4, y 4, w 92, h 32; squaring sets w to 32; centring gives y (40-32)/2 =
        /// 4 and x (100-32)/2 = 34, so PaddingRight is 100-66 = 34 and PaddingBottom 40-36 = 4.
        /// With ScaleRatio 2 every scaled value doubles.
        /// </summary>
        void GeneratePaddingValues()
        {
            float x = 0, y = 0;
            float h = this.H;
            float w = this.W;

            if (this.Padding != null)
            {
                x = this.Padding.Value;
                // Horizontal padding applies to every field type that has Padding set.
                w = this.W - (this.Padding.Value * 2);

                // For certain types of field:
                // Since multiple choice and image field types have their own special way of handling vertical padding (where the options can float within the padded area),
                // we won't prevent the y and height from being padded.
                if (this.Field.Type == FieldType.CheckBox || (this.Field.Type == FieldType.Image && this.DisplayType.HasValue && this.DisplayType.Value != 1) ||
                    (this.Field.Type == FieldType.Date || this.Field.Type == FieldType.CheckBoxGroup || this.Field.Type == FieldType.Signature))
                {
                    y = this.Padding.Value;
                    h = this.H - (this.Padding.Value * 2);
                }
            }

            // Check boxes are capped at MaxSize in table cells, made square except for DisplayType
            // 4 and 5, then centred vertically and aligned horizontally within the full position.
            if (this.Field.Type == FieldType.CheckBox)
            {
                if (this is TableFieldPositionViewModel)
                {
                    var maximumSize = ((TableFieldPositionViewModel)this).MaxSize;
                    if (maximumSize != null)
                    {
                        h = (h > maximumSize.Value ? maximumSize.Value : h);
                        w = (w > maximumSize.Value ? maximumSize.Value : w);
                    }
                }

                if (DisplayType != 4 && DisplayType != 5)
                {
                    if (h > w)
                    {
                        // The smaller side wins; equal sides leave both unchanged.
                        h = w;
                    }
                    else
                    {
                        w = h;
                    }
                }

                if (this.H > h)
                {
                    // This vertical centring replaces any y set by padding.
                    y = (this.H - h) / 2;
                }
                if (this.W > w)
                {
                    // Left alignment keeps x from padding, or 0 when there is no padding.
                    switch (Align.ToLower())
                    {
                        case "center":
                            x = (this.W - w) / 2;
                            break;
                        case "right":
                            x = this.W - w;
                            break;
                    }
                }
            }

            this._unscaledPaddingValues = new PaddingValuesDef()
            {
                X = x,
                Y = y,
                W = w,
                H = h,

                PaddingTop = y,
                PaddingRight = this.W - (x + w),
                PaddingBottom = this.H - (y + h),
                PaddingLeft = x
            };

            this._paddingValues = new PaddingValuesDef()
            {
                X = x * this.ScaleRatio,
                Y = y * this.ScaleRatio,
                W = w * this.ScaleRatio,
                H = h * this.ScaleRatio,

                PaddingTop = y * this.ScaleRatio,
                PaddingRight = (this.W - (x + w)) * this.ScaleRatio,
                PaddingBottom = (this.H - (y + h)) * this.ScaleRatio,
                PaddingLeft = x * this.ScaleRatio
            };
        }

        public string PageBackgroundFileId { get; set; }
        public string FormId { get; set; }

        [Obsolete]
        public bool? Hidden => Visible.HasValue ? !Visible.Value : false;

        public Dictionary<object, object> Context { get; set; }

        public void RaisePropertyChange(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            // Lets a framework-side BindableBase raise its own change event under the same
            // property name.
            FrameworkPropertyOverrides?.OnPropertyChanged(propertyName);
        }

        public void SavePropertyValue(string propertyName, CalculationValue value)
        {
            switch (propertyName)
            {
                case "BackgroundColor":
                    this.BackgroundColor = value?.ToString();
                    RaisePropertyChange("BackgroundColor");
                    break;
                case "Color":
                    this.Color = value?.ToString();
                    RaisePropertyChange("Color");
                    break;
                case "Visible":
                    // Any unparseable or null value hides the position; Hidden is raised because
                    // it derives from Visible.
                    this.Visible = bool.TryParse(value?.ToString(), out bool isVisible) ? isVisible : false;
                    RaisePropertyChange("Visible");
                    RaisePropertyChange("Hidden");
                    break;
            }

            // Table cell positions receive every property name, including ones not handled above.
            if (this.Field.Type == FieldType.Table && this.TablePositions != null)
            {
                foreach (var tablePosition in this.TablePositions)
                {
                    tablePosition.SavePropertyValue(propertyName, value);
                }
            }
        }

        public BindableBase FrameworkPropertyOverrides { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Returns the field type's name, such as "CheckBox".
        /// </summary>
        public override string ToString()
        {
            return this.Field.Type.ToString();
        }

        public GPSValue GetGPSFieldValue()
        {
            return FieldValue.GetGPSValue();
        }

        public async Task SetGPSFieldValue(double? latitude, double? longitude, int? accuracy, string attachmentId = null)
        {
            await FieldValue.SetGPSValue(latitude, longitude, accuracy, attachmentId);
        }

        public async Task SetGPSFieldValue(GPSValue gps)
        {
            // A null value is passed to FieldValue.SendToCalc instead of setting coordinates.
            if (gps == null)
            {
                await FieldValue.SendToCalc(null);
            }
            else
            {
                // Latitude, Longitude and Accuracy are read with .Value, so each must have a value
                // or InvalidOperationException is thrown.
                await FieldValue.SetGPSValue(gps.Latitude.Value, gps.Longitude.Value, gps.Accuracy.Value, gps.AttachmentId, gps.FileId);

            }
        }

        public bool IsChecked()
        {
            // Passes this position's ItemId, which may be null.
            return FieldValue != null && FieldValue.IsChecked(this.ItemId);
        }

        public async Task SetChecked(bool? check = null)
        {
            if (FieldValue != null)
            {
                // A plain check box sets its own value; any other type is treated as a group
                // option identified by ItemId, and without one the change is logged and skipped.
                if (FieldValue.Field.Type == FieldType.CheckBox)
                {
                    await FieldValue.SetChecked(check);
                }
                else
                {
                    if (this.ItemId == null || !this.ItemId.HasValue)
                    {
                        Logger.Log(LogLevel.Error, $"Missing item id for check box group {Id} - {FieldId}");
                    }
                    else
                    {
                        await FieldValue.SetCheckedInGroup(this.ItemId.Value, check);
                    }
                }
            }
        }

        /// <summary>
        /// No-op defaults let callers invoke focus moves before a view assigns real handlers.
        /// </summary>
        public Action SetFocus = () => { };
        public Action FocusNextReturnField = () => { };
        public Action FocusNextTabField = () => { };
        public Action FocusPreviousTabField = () => { };

        public void MoveFocusToNextEnterField()
        {
            FocusNextReturnField?.Invoke();
        }

        public void MoveFocusToNextTabField()
        {
            FocusNextTabField?.Invoke();
        }

        public void MoveFocusToPreviousTabField()
        {
            FocusPreviousTabField?.Invoke();
        }
    }
}
