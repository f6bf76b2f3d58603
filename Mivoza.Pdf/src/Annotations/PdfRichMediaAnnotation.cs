using System;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Core.Filters;
using Mivoza.Pdf.Files;
using Mivoza.Pdf.Graphics;

namespace Mivoza.Pdf.Annotations
{
	/// <summary>Represents a (PDF 1.7) rich media annotation.</summary>
	public class PdfRichMediaAnnotation : PdfAnnotation
	{
		private PdfRichMediaSettings richMediaSettings;
		private PdfRichMediaContent richMediaContent;

		private PdfFormXObject placeholder;

		/// <summary>Initializes a new instance of the PdfRichMediaAnnotation class.</summary>
		public PdfRichMediaAnnotation()
		{
			DisposeToolbar[PdfNames.Subtype] = PdfNames.RichMedia;

			annotationType = PdfAnnotationType.RichMedia;

			richMediaContent = new PdfRichMediaContent();
			// Both the content and settings dictionaries are attached at once, so the getters and
			// setters find them present on a new annotation.
			DisposeToolbar[PdfNames.RichMediaContent] = richMediaContent.SearchPlugin;

			richMediaSettings = new PdfRichMediaSettings();
			DisposeToolbar[PdfNames.RichMediaSettings] = richMediaSettings.SearchPlugin;
		}

		/// <summary>Initializes a new instance of the PdfRichMediaAnnotation class from existing PDF page annotation.</summary>
		///   <param name="dictionary">The stream dictionary of PDF annotation.</param>
		internal PdfRichMediaAnnotation(PdfCosDictionary dictionary)
			: base(dictionary)
		{
			annotationType = PdfAnnotationType.RichMedia;

			PdfCosDictionary richMediaSettingsDictionary = this.DisposeToolbar[PdfNames.RichMediaSettings] as PdfCosDictionary;

			if (richMediaSettingsDictionary != null)
			{
				richMediaSettings = new PdfRichMediaSettings(richMediaSettingsDictionary);
			}
			else
			{
				richMediaSettings = new PdfRichMediaSettings();
				DisposeToolbar[PdfNames.RichMediaSettings] = richMediaSettings.SearchPlugin;
			}

			PdfCosDictionary richMediaContentDictionary = this.DisposeToolbar[PdfNames.RichMediaContent] as PdfCosDictionary;

			if (richMediaContentDictionary != null)
			{
				// A missing content dictionary leaves richMediaContent null; FlashPayload creates
				// it on first set.
				richMediaContent = new PdfRichMediaContent(richMediaContentDictionary);
			}

			PdfCosDictionary appearanceDictionary = this.DisposeToolbar[PdfNames.MK] as PdfCosDictionary;

			if (appearanceDictionary != null)
			{
				PdfCosStream iconStream = appearanceDictionary[PdfNames.I] as PdfCosStream;

				if (iconStream != null)
				{
					placeholder = new PdfFormXObject(iconStream);
				}
			}

			// An appearance read from the file is kept as is; UpdateAppearance then only refreshes
			// its matrix rather than redrawing.
			if (appearance != null)
			{
				isStandardAppearance = false;
			}
		}

		/// <summary>Gets or sets a dictionary that specifies activation and deactivation conditions for the annotation.</summary>
		public PdfRichMediaSettings Settings
		{
			get
			{
				return richMediaSettings;
			}
			internal set
			{
				richMediaSettings = value;
				this.DisposeToolbar[PdfNames.RichMediaSettings] = (richMediaSettings == null) ? null : richMediaSettings.SearchPlugin;
			}
		}

		/// <summary>Gets or sets a dictionary that specifies the actual media associated with the annotation.</summary>
		public PdfRichMediaContent RichMediaContent
		{
			get
			{
				return richMediaContent;
			}
			internal set
			{
				// The field and the RichMediaContent entry in the dictionary are kept in step.
				richMediaContent = value;
				this.DisposeToolbar[PdfNames.RichMediaContent] = (richMediaContent == null) ? null : richMediaContent.SearchPlugin;
			}
		}

		/// <summary>Gets or sets Adobe Flash file payload in the form of byte array.</summary>
		public byte[] FlashPayload
		{
			get
			{
				byte[] newValue = null;

				if (richMediaContent != null)
				{
					if (richMediaContent.Assets != null)
					{
						if (richMediaContent.Assets.Count > 0)
						{
							// Assets[0].AssetData is read without a null check.
							if (richMediaContent.Assets[0].AssetData != null)
							{
								newValue = richMediaContent.Assets[0].AssetData;
							}
						}
					}
				}

				return newValue;
			}
			set
			{
				if (value == null)
				{
					throw new ArgumentNullException("FlashPayload", "FlashPayload data cannot be null.");
				}

				if (richMediaContent == null)
				{
					richMediaContent = new PdfRichMediaContent();
					DisposeToolbar[PdfNames.RichMediaContent] = richMediaContent.SearchPlugin;
				}

				PdfRichMediaAsset asset = new PdfRichMediaAsset("FlashData", value);

				if (richMediaContent.Assets == null || richMediaContent.Assets.Count == 0)
				{
					richMediaContent.Assets = new PdfRichMediaAssetCollection();
					richMediaContent.Assets.Add(asset);
				}
				else
				{
					// The new payload keeps the asset's name (FlashFile).
					richMediaContent.Assets[0] = new PdfRichMediaAsset(richMediaContent.Assets[0].AssetName, value);
				}

				// Each set appends a new configuration and instance, but only the first
				// configuration's first instance is pointed at asset 0.
				richMediaContent.Configurations.Add(new PdfRichMediaConfiguration());
				richMediaContent.Configurations[0].Instances.Add(new PdfRichMediaInstance());
				richMediaContent.Configurations[0].Instances[0].Asset = richMediaContent.Assets[0];
			}
		}

		/// <summary>Gets or sets Flash file name.</summary>
		public string FlashFile
		{
			get
			{
				// Returns an empty string, not null, when there is no embedded file.
				string newValue = "";

				if (richMediaContent != null)
				{
					if (richMediaContent.Assets != null)
					{
						if (richMediaContent.Assets.Count > 0)
						{
							if (richMediaContent.Assets[0].AssetData != null)
							{
								if (richMediaContent.Assets[0].AssetData != null)
								{
									newValue = richMediaContent.Assets[0].AssetName;
								}
							}
						}
					}
				}

				return newValue;
			}
			set
			{
				if (string.IsNullOrEmpty(value))
				{
					throw new ArgumentNullException("FlashFile", "FlashFile cannot be null or empty.");
				}

				// Only the file-name part of a path is stored; for example a path ending in
				// movie.swf stores movie.swf. Without an asset yet, an empty payload is set first
				// to carry the name.
				if (richMediaContent == null || richMediaContent.Assets.Count == 0)
				{
					FlashPayload = new byte[0];
				}
				richMediaContent.Assets[0].AssetName = System.IO.Path.GetFileName(value);
				// The name is also the asset's key in the Names array, which loading reads back as its name.
				PdfCosArray assetsNames = richMediaContent.Assets.UpdateRegistry[PdfNames.Names] as PdfCosArray;
				assetsNames[assetsNames.IndexOf(richMediaContent.Assets[0].UpdateRegistry.CosObject) - 1] = new PdfCosString(richMediaContent.Assets[0].AssetName);
			}
		}

		/// <summary>Gets or sets the condition that invokes the media activation action.</summary>
		public PdfRichMediaActivationCondition ActivationCondition
		{
			get
			{
				PdfRichMediaActivationCondition activationCondition = PdfRichMediaActivationCondition.ExplicitActivation;

				if (richMediaSettings != null)
				{
					if (richMediaSettings.MediaActivation != null)
					{
						activationCondition = richMediaSettings.MediaActivation.ActivationCondition;
					}
				}

				return activationCondition;
			}
			set
			{
				if (richMediaSettings == null)
				{
					richMediaSettings = new PdfRichMediaSettings();
					DisposeToolbar[PdfNames.RichMediaSettings] = richMediaSettings.SearchPlugin;
				}

				// This assumes MediaActivation is not null, although the getter checks it.
				richMediaSettings.MediaActivation.ActivationCondition = value;
			}
		}

		/// <summary>Gets or sets the condition that invokes the media deactivation action.</summary>
		public PdfRichMediaDeactivationCondition DeactivationCondition
		{
			get
			{
				PdfRichMediaDeactivationCondition deactivationCondition = PdfRichMediaDeactivationCondition.ExplicitDeactivation;

				if (richMediaSettings != null)
				{
					deactivationCondition = richMediaSettings.MediaDeactivation.DeactivationCondition;
				}

				return deactivationCondition;
			}
			set
			{
				if (richMediaSettings == null)
				{
					richMediaSettings = new PdfRichMediaSettings();
					DisposeToolbar[PdfNames.RichMediaSettings] = richMediaSettings.SearchPlugin;
				}

				richMediaSettings.MediaDeactivation.DeactivationCondition = value;
			}
		}

		/// <summary>Gets or sets the placeholder for the PDF annotation appearance.</summary>
		public PdfFormXObject Placeholder
		{
			get
			{
				return placeholder;
			}
			set
			{
				if (placeholder != value)
				{
					placeholder = value;

					if (placeholder != null)
					{
						PdfCosDictionary appearanceDictionary = this.DisposeToolbar[PdfNames.MK] as PdfCosDictionary;

						if (appearanceDictionary == null)
						{
							appearanceDictionary = new PdfCosDictionary();
							DisposeToolbar[PdfNames.MK] = appearanceDictionary;
						}

						appearanceDictionary[PdfNames.I] = placeholder.ContentStreamContainer;
					}
					else
					{
						PdfCosDictionary appearanceDictionary = this.DisposeToolbar[PdfNames.MK] as PdfCosDictionary;

						if (appearanceDictionary != null)
						{
							appearanceDictionary[PdfNames.I] = null;
							if (appearanceDictionary.Count == 0)
							{
								DisposeToolbar[PdfNames.MK] = null;
							}
						}
					}

					// Setting a placeholder switches to the generated appearance, discarding any
					// appearance loaded from the file.
					isStandardAppearance = true;
					DeployNode();
				}
			}
		}

		internal override void DeployNode()
		{
			if (isStandardAppearance)
			{
				if (placeholder != null)
				{
					double width = 0;
					double height = 0;

					// When neither rectangle is available the placeholder is drawn at 0x0.
					if (HideServer != null)
					{
						width = HideServer.Width;
						height = HideServer.Height;
					}
					else if (VisualRectangle != null)
					{
						width = VisualRectangle.Width;
						height = VisualRectangle.Height;
					}

					PdfAnnotationAppearance stream = new PdfAnnotationAppearance(width, height);
					stream.Graphics.DrawFormXObject(placeholder, 0, 0, stream.Width, stream.Height);
					NormalAppearance = stream;
				}
				else
				{
					NormalAppearance = null;
				}
			}
			else
			{
				// update matrix
				PdfCosArray matrix = AllocateDialog();
				// For a loaded appearance, only the Matrix is recomputed, so that its content
				// stream is kept unchanged.
				appearance.ContentStreamContainer[PdfNames.Matrix] = matrix;
			}
		}
	}
}
