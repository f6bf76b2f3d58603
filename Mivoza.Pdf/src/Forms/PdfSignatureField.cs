/*
 * Wraps a signature form-field dictionary and keeps its V and Lock entries in step with the
 * Signature and LockFieldAction properties. The public constructor builds a new dictionary with
 * widget defaults, and the internal one adopts a loaded dictionary. The internal constructor
 * recognises a signature value only for three SubFilter names. Setting Signature writes V and then
 * redraws through CreateAppearance, which passes the work to the first widget's DeployNode.
 */
using System;
using System.Collections.Generic;
using Mivoza.Pdf.Annotations;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.DigitalSignatures;
using Mivoza.Pdf.Graphics;

namespace Mivoza.Pdf.Forms
{
	/// <summary>
	/// Represents digital signature field of the PDF AcroForm.
	/// </summary>
	public class PdfSignatureField : PdfField
	{
		private PdfBaseDigitalSignature signature;
		private PdfSignatureLockFieldAction lockFieldAction;


		/// <summary>
		/// Creats new instance of the <see cref="PdfSignatureField"/> class.
		/// </summary>
		/// <param name="name">Field name.</param>
		public PdfSignatureField(string name)
			: base(name)
		{
			this.DeployMenuItem(name);

			base.Type = PdfFieldType.Signature;
			this.DisconnectServer[PdfNames.FT] = PdfNames.Sig;
			this.DisconnectServer[PdfNames.T] = new PdfCosString(name);

			this.DisconnectServer[PdfNames.Type] = PdfNames.Annot;
			this.DisconnectServer[PdfNames.Subtype] = PdfNames.Widget;
			this.DisconnectServer[PdfNames.Rect] = new PdfCosArray(0, 0, 1, 1);
			this.DisconnectServer[PdfNames.F] = new PdfCosNumber((int)PdfAnnotationFlags.Print);

			PdfCosDictionary bsDictionary = new PdfCosDictionary();
			// Border style S with width 1 gives a solid 1-unit border.
			bsDictionary[PdfNames.S] = PdfNames.S;
			bsDictionary[PdfNames.W] = new PdfCosNumber(1);

			this.DisconnectServer[PdfNames.BS] = bsDictionary;

			this.SearchOutline = Mivoza.Pdf.NetStandard.AcroFormHelper.ExpandDottedName(this.DisconnectServer);

			this.SplitSelection();
		}

		internal PdfSignatureField(string name, PdfCosDictionary dictionary, bool preserveDisplayInformation)
			: base(name)
		{
			base.Type = PdfFieldType.Signature;
			this.DisconnectServer = dictionary;

			// A loaded Lock dictionary is wrapped so that LockFieldAction returns the stored
			// settings; without one, the property stays null.
			PdfCosDictionary lockDictionary = this.DisconnectServer[PdfNames.Lock] as PdfCosDictionary;
			if (lockDictionary != null)
			{
				this.lockFieldAction = new PdfSignatureLockFieldAction(lockDictionary);
			}

			// SearchOutline is assigned here only when display information is kept.
			if (preserveDisplayInformation)
			{
				this.SearchOutline = Mivoza.Pdf.NetStandard.AcroFormHelper.ExpandDottedName(this.DisconnectServer);
			}

			PdfCosDictionary valueDictionary = this.DisconnectServer[PdfNames.V] as PdfCosDictionary;
			if (valueDictionary != null)
			{
				// The empty-string default matches none of the names below, so a V with no
				// SubFilter, or with any other filter, leaves Signature null.
				string subFilter = valueDictionary.GetKeyValueAsString(PdfNames.SubFilter, "");
				if (subFilter == "/adbe.pkcs7.detached" || subFilter == "/adbe.pkcs7.sha1" || subFilter == "/ETSI.CAdES.detached")
				{
					signature = new PdfComputedDigitalSignature(valueDictionary);
				}
			}

			this.SplitSelection();
		}

		/// <summary>
		/// Gets or sets field digital signature.
		/// </summary>
		public PdfBaseDigitalSignature Signature
		{
			get
			{
				return signature;
			}
			set
			{
				signature = value;

				if (signature == null)
				{
					base.DisconnectServer[PdfNames.V] = null;
				}
				else
				{
					base.DisconnectServer[PdfNames.V] = signature.SignatureDictionary;
				}

				// The appearance is rebuilt on every assignment, including null, which clears it.
				this.CreateAppearance();
			}
		}

		/// <summary>
		/// Gets or sets defines an action that will be performed when signing is finished.
		/// </summary>
		public PdfSignatureLockFieldAction LockFieldAction
		{
			get
			{
				return lockFieldAction;
			}
			set
			{
				// Unlike Signature, changing the lock does not rebuild the appearance.
				lockFieldAction = value;

				if (this.lockFieldAction == null)
				{
					base.DisconnectServer[PdfNames.Lock] = null;

				}
				else
				{
					base.DisconnectServer[PdfNames.Lock] = lockFieldAction.Dictionary;
				}
			}
		}

		protected internal override void CreateAppearance()
		{
			// Only the first widget is redrawn. With no signature its normal appearance is
			// removed; otherwise DeployNode draws the signature text.
			PdfSignatureWidget widget = this.Widgets[0] as PdfSignatureWidget;
			if (this.signature == null)
			{
				widget.NormalAppearance = null;
			}
			else
			{
				widget.DeployNode();
			}
		}
	}
}
