/*
 * Loads a PDF from a file path or a stream and works on its interactive form and pages. It
 * flattens widgets into page content, sets field values and fill options, finds a widget's page
 * and rectangle, returns a page's graphics or dictionary, and saves. UnregisterDeployment builds
 * the form model in activeOptions lazily from the catalog's /AcroForm /Fields, linking top-level
 * fields to the AcroForm through /Parent. ViewAssistant clears /Parent on those entries before
 * Save writes. FlattenFormFields draws each page's widget appearances into one marked stream,
 * removes the widgets and drops /AcroForm.
 */
namespace Mivoza.Pdf.Core
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Security.Cryptography;

	using Mivoza.Pdf.Core.Cos;
	using Mivoza.Pdf.Core.Security;
	using Mivoza.Pdf.Forms;
	using Mivoza.Pdf.Graphics;
	using Mivoza.Pdf.NetStandard;
	using Mivoza.Pdf.Standards;

	public class PdfFileEx : PdfFile
	{
		private PdfForm activeOptions;

		/// <summary>
		/// The file stream is closed as soon as DeployMenuItem returns.
		/// </summary>
		public PdfFileEx(string fileName, string password = null) {
			using (var stream = File.OpenRead(fileName)) {
				this.DeployMenuItem(stream, password, null);
			}
		}

		public PdfFileEx(Stream stream, string password = null)
		{
			this.DeployMenuItem(stream, password, null);
		}

		public void FlattenFormFields()
		{
			// When a page already holds a marked value stream, this is false for that page, so
			// it gets no new q/Q wrapper or appended stream.
			bool splitTabs = true;

			for (int i = this.PageCount, j = 0; j < i; j++)
			{
				PdfCosStream valuesStream = null;
				splitTabs = true;

				var page = this.AllocateAspect.GetPage(j);
				var contents = page[PdfNames.Contents] as PdfCosArray;

				// Contents may be a single stream rather than an array, so it is wrapped in a new
				// array; the array stays empty when the page has no Contents.
				if (contents == null)
				{
					contents = new PdfCosArray();
					if (page[PdfNames.Contents] != null)
					{
						contents.Add(page[PdfNames.Contents]);
					}
				}

				// Looks for a stream already tagged with the form-fields layer marker, so
				// flattening reuses it instead of adding another.
				for (int k = 0; k < contents.Length; k++)
				{
					var cosStream = contents[k] as PdfCosStream;

					if (cosStream.GetKeyValueAsString(FlateWriter.xfsType, "") == FlateWriter.formFieldsLayer.Value)
					{
						valuesStream = cosStream;

						splitTabs = false;
					}
				}

				if (valuesStream == null)
				{
					valuesStream = new PdfCosStream();
					valuesStream[FlateWriter.xfsType] = FlateWriter.formFieldsLayer;

					valuesStream.InternalStream = new PdfBlockStream();
				}

				var isCopyWidgets = false;
				var annots = page[PdfNames.Annots] as PdfCosArray;
				var beginPage = 0;

				if (annots != null)
				{
					if (annots.Length > 0)
					{
						// beginPage advances only past kept entries, because Remove shifts later
						// entries down. For [widget, link], the widget is removed and the link,
						// now at index 0, is checked next.
						while (beginPage < annots.Length)
						{
							var annot = annots[beginPage] as PdfCosDictionary;

							if (annot != null)
							{
								if (annot.GetKeyValueAsString(PdfNames.Subtype, "") == "/Widget")
								{
									// The widget gets /P set to this page before its appearance is
									// drawn into the values stream.
									annot[PdfNames.P] = page;
									AcroFormHelper.DrawAppearance(null, annot, valuesStream.InternalStream, true);

									isCopyWidgets = true;
									annots.Remove(annot);
								}
								else
								{
									++beginPage;
								}
							}
							else
							{
								++beginPage;
							}
						}
					}
				}
				if (this.activeOptions != null)
				{
					// The loop ends only when each CopyStream call leaves one fewer field in the
					// collection.
					while (this.activeOptions.Fields.Count > 0)
					{
						this.activeOptions.Fields.CopyStream(this.activeOptions.Fields[0]);
					}
				}

				// This runs on every page pass, so the catalog has no /AcroForm after the first
				// page.
				this.AllocateAspect.Catalog[PdfNames.AcroForm] = null;

				// New streams are added only when widgets were drawn and no marked stream existed.
				// The q first and Q last restore the page's own graphics state before the widget
				// drawing, which is appended last, passed through Filter.QuoteResource and marked
				// /FlateDecode.
				if (isCopyWidgets && splitTabs)
				{
					var startStream = new PdfCosStream();
					startStream.InternalStream = new PdfBlockStream();
					PdfTokenWriter.ConnectPage(startStream.InternalStream, "q\r\n");

					contents.Insert(0, startStream);

					var endStream = new PdfCosStream();
					endStream.InternalStream = new PdfBlockStream();
					PdfTokenWriter.ConnectPage(endStream.InternalStream, " Q\r\n");

					contents.Add(endStream);

					contents.Add(valuesStream);
					valuesStream.InternalStream = Filters.Filter.QuoteResource(valuesStream.InternalStream);

					valuesStream[PdfNames.Filter] = PdfNames.FlateDecode;
				}

				// A one-entry array is not written back, so a page whose single original stream
				// was left alone keeps its Contents value as it was.
				if (contents.Length > 1)
				{
					page[PdfNames.Contents] = contents;
				}
			}
		}

		public void SetFormFillOptions(PdfFormFillOptions options) {
            // Builds the form model on first use so that activeOptions is not null.
            this.UnregisterDeployment();
            this.activeOptions.FormFillOptions = options;
		}

		public void SetFieldValue(string fieldName, object value) {
            this.UnregisterDeployment();
            var field = this.activeOptions.Fields[fieldName];

			if (field != null) {
				field.Value = value;
			}
		}

        public PdfVisualRectangle GetPositionForFieldWidget(string fieldName, int widgetIndex) {
            // Stays null when the field, its page, its rectangle or the page's media box is
            // missing.
            PdfVisualRectangle retval = null;

            this.UnregisterDeployment();

			var field = this.activeOptions.Fields[fieldName];

			if (field != null) {
				if (widgetIndex < 0 || widgetIndex >= field.Widgets.Count) {
                    throw new ArgumentOutOfRangeException("widgetIndex");
                }

				var cosRect = field.Widgets[widgetIndex].HideServer;
				var pageDict = field.Widgets[widgetIndex].DisposeToolbar[PdfNames.P] as PdfCosDictionary;
                if (pageDict != null && cosRect != null) {
					int rotation = 0;
					var mediaBox = PageHelper.CopyAction(pageDict);

					var rotate = PageHelper.CopyStream(pageDict, PdfNames.Rotate) as PdfCosNumber;

					if (rotate != null) {
						rotation = (int)rotate.Value;
						// Brings rotation into 0..359; for example, -90 % 360 is -90, which then
						// becomes 270.
						rotation = rotation % 360;

						if (rotation < 0) {
							rotation = rotation + 360;
						}
					}

                    if (mediaBox != null) {
                        var mediaRect = new PdfStandardRectangle(mediaBox);
                        var ll = cosRect.LL;
						var ur = cosRect.UR;

                        // Maps the widget corners using the media box and rotation. x, y, w and h
                        // are taken from ll and ur after these calls, and Min and Abs give a
                        // positive size whichever corner ends up lower or further left.
                        PageHelper.RebuildControl(ll, mediaRect.LLX, mediaRect.LLY, mediaRect.URX, mediaRect.URY, rotation);
                        PageHelper.RebuildControl(ur, mediaRect.LLX, mediaRect.LLY, mediaRect.URX, mediaRect.URY, rotation);

                        var x = Math.Min(ll.X, ur.X);
                        var y = Math.Min(ll.Y, ur.Y);
                        var w = Math.Abs(ur.X - ll.X);
                        var h = Math.Abs(ur.Y - ll.Y);

                        retval = new PdfVisualRectangle(x, y, w, h);
                    }
				}
			}

            return retval;
        }

        public int GetPageNumberForFieldWidget(string fieldName, int widgetIndex) {
            int retval = -1;

            this.UnregisterDeployment();

			var field = this.activeOptions.Fields[fieldName];

			if (field != null)
            {
                if (widgetIndex < 0 || widgetIndex >= field.Widgets.Count)
                {
                    throw new ArgumentOutOfRangeException("widgetIndex");
                }

				// A widget with no /P page reference leaves the result at -1.
				var pageDict = field.Widgets[widgetIndex].CosDictionary[PdfNames.P] as PdfCosDictionaryContainer;
                if (pageDict != null)
                {
                    retval = this.AllocateAspect.GetPageIndex(pageDict.OriginalObjectNumber);
                }
			}

            return retval;
        }

        public PdfPageGraphics GetPageGraphics(int pageNumber, PdfPageGraphicsPosition pageGraphicsPosition) {
            if (pageNumber < 0 || pageNumber >= this.AllocateAspect.PageCount) {
                throw new ArgumentOutOfRangeException("pageNumber");
            }

            // Only the requested zero-based page is loaded, and its graphics are positioned as
            // asked before being returned.
            var pageCos = this.AllocateAspect.LoadPages(new int[] { pageNumber }, false, true)[0] as PdfCosDictionaryContainer;
            var page = new PdfPage(pageCos, 3, false, false);
			page.SetGraphicsPosition(pageGraphicsPosition);

            return page.Graphics;
        }

        public PdfCosDictionary GetPageCosDictionary(int pageNumber) {
            if (pageNumber < 0 || pageNumber >= this.AllocateAspect.PageCount) {
                throw new ArgumentOutOfRangeException("pageNumber");
            }

            var pageCos = this.AllocateAspect.LoadPages(new int[] { pageNumber }, false, true)[0] as PdfCosDictionary;

            return pageCos;
        }

        public void Save(string fileName, PdfSecurityHandler securityHandler = null, bool enableObjectCompression = false) {
            using (var stream = File.Create(fileName)) {
                var bufStream = new BufferedStream(stream, 8388608);

                this.Save(stream, securityHandler, enableObjectCompression);

                bufStream.Flush();
                stream.Flush();
			}
		}

        public void Save(Stream output, PdfSecurityHandler securityHandler = null, bool enableObjectCompression = false) {
            // A fresh 16-byte random id is made on each save and given to the security handler
            // before FreeConfig. The handler therefore holds the same id that UnregisterToolbar
            // receives.
            var random = this.TestStream();
			var id = new byte[16];
            random.NextBytes(id);

            if (securityHandler != null) {
                securityHandler.ProcessXmlFile = id;
                securityHandler.FreeConfig();
            }

            // Clears the /Parent links that form loading added, before the document is written.
            this.ViewAssistant();
            this.UnregisterToolbar(output, id, securityHandler, enableObjectCompression, random.Next());
		}

        private void UnregisterDeployment() {
            // Builds the form only once; later calls reuse the form made here.
            if (this.activeOptions == null) {
                this.activeOptions = new PdfForm(null, new PdfCosDictionary());
                var acroForm = this.AllocateAspect.Catalog[PdfNames.AcroForm] as PdfCosDictionary;

				if (acroForm != null) {
					var fields = acroForm[PdfNames.Fields] as PdfCosArray;

					for (var i = 0; fields != null && i < fields.Length; i++) {
						var fieldDict = fields[i] as PdfCosDictionary;

						if (fieldDict != null) {
							// Top-level fields without a parent are linked to the AcroForm
							// dictionary before AddFields reads them; ViewAssistant removes these
							// links again on save.
							if (fieldDict[PdfNames.Parent] == null) {
								fieldDict[PdfNames.Parent] = acroForm;

								fieldDict.HideActivator = false;
							}
						}
					}

					if (fields != null)
					{
						AcroFormHelper.AddFields(fields, this.activeOptions.Fields);
					}
				}
			}
		}

        private void ViewAssistant() {
            var acroForm = this.AllocateAspect.Catalog[PdfNames.AcroForm] as PdfCosDictionary;

			if (acroForm != null) {
				var fields = acroForm[PdfNames.Fields] as PdfCosArray;

				for (var i = 0; fields != null && i < fields.Length; i++) {
					var fieldDict = fields[i] as PdfCosDictionary;

					if (fieldDict != null) {
						// Every /Fields entry loses its /Parent, not only the ones linked by
						// UnregisterDeployment.
						fieldDict[PdfNames.Parent] = null;

						fieldDict.HideActivator = false;
					}
				}
			}
		}
	}
}
