/*
 * Wraps a page definition for display. It looks up the page's background image through the first
 * template found in the shared Context dictionary. It scales oversize pages down to MaxPageSize.
 * Of the calculated values it receives, it applies only "Visible", which it then reports to
 * PropertyChanged listeners and FrameworkPropertyOverrides.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using Client.Core.BusinessLayer;
using Client.Core.BusinessLayer.Calculation;
using Client.Core.DataAccessLayer;
using Client.Core.Helpers;
using DrabeRia.Calculator;
using DrabeRia.Common.Contracts.Shared.Types;
using Newtonsoft.Json;

namespace Client.Core.ViewModels
{
	public class PageViewModel : PageDef, INeedsContext, IMobileCalculable, INotifyPropertyChanged
	{
		private float? _scaleRatio;

		public Core.DataAccessLayer.File BackgroundImageFile
		{
			get
			{
				if (Context == null)
				{
					return null;
				}

				// With no Context, no TemplateViewModel among its values, no FileIdsToFiles map or
				// no entry keyed by FileId's string form, the result is null.
				var template = Context.Values.Where(x => x is TemplateViewModel).Cast<TemplateViewModel>().FirstOrDefault();

				if (template != null && template.FileIdsToFiles != null)
				{
					if (template.FileIdsToFiles.ContainsKey(FileId.ToString()))
					{
						return template.FileIdsToFiles[FileId.ToString()];
					}
					else
					{
						return null;
					}
				}

				return null;
			}
		}

		public float ScaleRatio
		{
			get
			{
				// The ratio is worked out once and cached, so later changes to Width, Height or
				// MaxPageSize don't alter it. Example: Width 2000, Height 1000 and MaxPageSize
				// 1000 give 1000/2000 = 0.5, so ScaledWidth is 1000 and ScaledHeight is 500. Pages
				// within the limit keep 1.
				if (!_scaleRatio.HasValue)
				{
					_scaleRatio = 1;

					if(Width > MaxPageSize || Height > MaxPageSize)
					{
						if (Width > Height)
						{
							_scaleRatio = MaxPageSize / Width;
						}
						else
						{
							_scaleRatio = MaxPageSize / Height;
						}
					}
				}

				return _scaleRatio.Value;
			}
		}

		public float ScaledWidth
		{
			get { return Width * ScaleRatio; }
		}

		public float ScaledHeight
		{
			get { return Height * ScaleRatio; }
		}

		public float MaxPageSize { get; set; }

		public Dictionary<object, object> Context { get; set; }

		//IMobileCalculable
		public CalculationRunner Calculator { get; set; }

		public void RaisePropertyChange(string propertyName)
		{
			if (this.PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));

			if (FrameworkPropertyOverrides != null)
				FrameworkPropertyOverrides.OnPropertyChanged(propertyName);
		}

		public void SavePropertyValue(string propertyName, CalculationValue value)
		{
			if (propertyName == "Visible")
			{
				var result = false;
				// A null value, or text that isn't a case-insensitive "true" or "false", hides the
				// page.
				if (bool.TryParse(value != null ? value.ToString() : null, out result))
				{
					Visible = result;
				}
				else
				{
					Visible = false;
				}

				RaisePropertyChange("Visible");
			}
		}

		public BindableBase FrameworkPropertyOverrides { get; set; }

		public event PropertyChangedEventHandler PropertyChanged;

		public string PropertyName { get; set; }
	}
}
