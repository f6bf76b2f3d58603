/*
 * Wraps the catalog's AcroForm dictionary, creating an empty one with an empty Fields array if
 * none exists, and builds the field and calculated-field collections over it. _readForm rebuilds
 * the field collection from the Fields array and ties each widget to the page whose Annots array
 * holds it. AddField and RemoveField keep the COS field tree of Fields, Kids and Parent links in
 * step as fields are added or removed. Import reads FDF, XFDF or a plain XML layout and applies
 * values to fields matched by full name. Export walks the Fields/Kids tree to write the same three
 * formats, and flattening all fields ends by replacing the AcroForm with an empty one.
 */
using System;
using System.IO;
using System.Text;
using System.Xml.Schema;
using System.Collections.Generic;
using Mivoza.Pdf;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Core.Xml;
using Mivoza.Pdf.NetStandard;
using Mivoza.Pdf.LogicalStructure;
using XmlWriter = System.Xml.XmlWriter;
using XmlWriterSettings = System.Xml.XmlWriterSettings;

namespace Mivoza.Pdf.Forms
{
	/// <summary>
	/// Represents PDF AcroForm.
	/// </summary>
	public class PdfForm
	{
		private bool _calculationOrderChanged;
		private Dictionary<string, object> _control;
		private PdfFormFillOptions _fillOptions;
		/// <summary>
		/// Every member reads the AcroForm through this field, so replacing it in _flushForm or
		/// through the internal CosDictionary setter switches all of them to the new dictionary at
		/// once.
		/// </summary>
		private PdfCosDictionary _acrofotmDictionary;
		private PdfFixedDocument _document;
		private PdfFieldCollection _fields;
		private PdfCalculatedFieldCollection _calculatedFields;

		internal PdfForm(PdfFixedDocument document, PdfCosDictionary rootDictionary)
		{
			_document = document;

			// If the catalog entry is missing or is not a dictionary, a new dictionary with an
			// empty Fields array is stored back in the catalog, so later code can rely on both
			// existing.
			_acrofotmDictionary = rootDictionary[PdfNames.AcroForm] as PdfCosDictionary;
			if (_acrofotmDictionary == null)
			{
				_acrofotmDictionary = new PdfCosDictionaryContainer();
				_acrofotmDictionary[PdfNames.Fields] = new PdfCosArray();
				rootDictionary[PdfNames.AcroForm] = _acrofotmDictionary;
			}

			_fields = new PdfFieldCollection(this);
			_calculatedFields = new PdfCalculatedFieldCollection(this);

			_control = new Dictionary<string, object>();
			_fillOptions = new PdfFormFillOptions();
		}

		internal bool CalculationOrderChanged
		{
			get { return _calculationOrderChanged; }
			set { _calculationOrderChanged = value; }
		}

		internal Dictionary<string, object> Control
		{
			get { return _control; }
			set { _control = value; }
		}

		/// <summary>
		/// Gets PDF form fill options.
		/// </summary>
		public PdfFormFillOptions FormFillOptions
		{
			get { return _fillOptions; }
			set
			{
				// Rejecting null means _fillOptions is never null once the constructor has run.
				if (value == null) throw new ArgumentNullException("FormFillOptions");
				_fillOptions = value;
			}
		}

		/// <summary>
		/// Gets the underlying PDF dictionary that represents PDF AcroForm.
		/// </summary>
		public PdfCosDictionary CosDictionary
		{
			get
			{
				return _acrofotmDictionary;
			}

			internal set
			{
				_acrofotmDictionary = value;
			}
		}

		internal PdfFixedDocument Document
		{
			get { return _document; }
		}

		/// <summary>
		/// Gets form fields collection.
		/// </summary>
		public PdfFieldCollection Fields
		{
			get { return _fields; }
		}

		/// <summary>
		/// Gets calculated fields collection.
		/// </summary>
		public PdfCalculatedFieldCollection CalculatedFields
		{
			get { return _calculatedFields; }
		}

		/// <summary>
		/// Gets or sets boolean value indicating if viewer application should update field appearances when form is shown.
		/// </summary>
		public bool NeedAppearances
		{
			get
			{
				// A missing key reads as false.
				return _acrofotmDictionary.GetKeyValueAsBool(PdfNames.NeedAppearances, false);
			}
			set
			{
				// The setter always writes an explicit boolean, even for false, rather than
				// removing the key.
				_acrofotmDictionary[PdfNames.NeedAppearances] = new PdfCosBoolean(value);
			}
		}

		/// <summary>
		/// If _fields already holds a field under fullName, the new field's widgets are moved to
		/// it, each with its Field link cleared first, and the COS tree is left untouched.
		/// Otherwise the new field's dictionary chain from AllocateAspect, starting at index 0, is
		/// matched name by name. Matching starts against the top-level Fields array and then
		/// descends one Kids level for each name that matches.
		/// </summary>
		internal void AddField(PdfField field, string fullName)
		{
			PdfField existingField;
			if ((existingField = _fields[fullName]) != null)
			{
				existingField.TestStream();

				field.TestStream();
				for (int i = 0; i < field.Widgets.Count; i++)
				{
					field.Widgets[i].Field = null;
					existingField.Widgets.Add(field.Widgets[i]);
				}
				return;
			}

			PdfCosDictionary parentDictionary = null;
			var fieldsArray = _acrofotmDictionary[PdfNames.Fields] as PdfCosArray;
			var fieldObjectsDictionaries = field.AllocateAspect;
			// Only the top-level Fields array is checked for the first dictionary; if it is
			// already there, nothing is added.
			if (fieldsArray.IndexOf(fieldObjectsDictionaries[0]) == -1)
			{
				for (int i = 0; i < fieldObjectsDictionaries.Count; i++)
				{
					// try to find field object dictionary with the same name as the current object dictionary
					bool found = false;
					string partialName = fieldObjectsDictionaries[i].SelectSolution("/T", "");
					for (int j = 0; j < fieldsArray.Length; j++)
					{
						var fieldCosDictionary = fieldsArray[j] as PdfCosDictionary;
						if (fieldCosDictionary.SelectSolution("/T", "") == partialName)
						{
							found = true;
							parentDictionary = fieldCosDictionary;
							// After a match, the next name in the chain is searched in the matched
							// node's Kids; if that node has no Kids, fieldsArray becomes null.
							fieldsArray = parentDictionary[PdfNames.Kids] as PdfCosArray;
							break;
						}
					}

					if (found)
					{
						// Every name in the chain matched, so a node with this full name already
						// exists. Both nodes are split with SplitFieldAndWidget, and the new
						// node's kids are appended to the existing node's Kids with their Parent
						// pointed there. For a chain [a, b] where a already has a kid b, step 0
						// matches a, step 1 matches b, and the new b's widgets join the old b.
						if (i + 1 == fieldObjectsDictionaries.Count)
						{
							AcroFormHelper.SplitFieldAndWidget(parentDictionary);
							AcroFormHelper.SplitFieldAndWidget(fieldObjectsDictionaries[i]);

							var parentKids = parentDictionary[PdfNames.Kids] as PdfCosArray;
							var fieldKids = fieldObjectsDictionaries[i][PdfNames.Kids] as PdfCosArray;
							for (int j = 0; j < fieldKids.Length; j++)
							{
								var widgetDictionary = fieldKids[j] as PdfCosDictionary;
								parentKids.Add(widgetDictionary);
								widgetDictionary[PdfNames.Parent] = parentDictionary;
							}
						}
						else if (fieldsArray == null)
						{
							return;
						}
					}
					else
					{
						// At the first unmatched name, that dictionary is attached under the last
						// matched node, or at top level with a null Parent, and the method stops.
						// For a chain [a, b, c] where only a exists, b is appended to a's Kids
						// with Parent = a, and c is not visited.
						if (parentDictionary != null)
						{
							fieldObjectsDictionaries[i][PdfNames.Parent] = parentDictionary;
						}
						else
						{
							fieldObjectsDictionaries[i][PdfNames.Parent] = null;
						}
						fieldsArray.Add(fieldObjectsDictionaries[i]);
						return;
					}
				}
			}
		}

		internal void RemoveField(PdfField field)
		{
			// Removes the field's node from its parent's Kids, then walks upward and removes each
			// ancestor left with no kids. The walk stops at the first ancestor that still has
			// others. Example: removing c from a.b.c, where b holds only c and a holds b and d,
			// takes c out of b, then b out of a, and stops because a still has d.
			var objectDictionary = field.DisconnectServer;
			var parentDictionary = objectDictionary[PdfNames.Parent] as PdfCosDictionary;
			while (parentDictionary != null)
			{
				var kidsArray = parentDictionary[PdfNames.Kids] as PdfCosArray;
				// _readForm sets a top-level field's Parent to the AcroForm dictionary, which has
				// no Kids, so the walk breaks here and the topmost removed node is then taken out
				// of the Fields array below.
				if (kidsArray == null)
				{
					break;
				}

				// The Parent link is cleared before removal, so the detached node no longer points
				// into the tree.
				objectDictionary[PdfNames.Parent] = null;
				kidsArray.Remove(objectDictionary);
				if (kidsArray.Length > 0)
				{
					// A parent that still has kids absorbed the removal, so nothing is removed
					// from the top-level array.
					objectDictionary = null;
					break;
				}

				objectDictionary = parentDictionary;
				parentDictionary = objectDictionary[PdfNames.Parent] as PdfCosDictionary;
			}

			if (objectDictionary != null)
			{
				(CosDictionary[PdfNames.Fields] as PdfCosArray).Remove(objectDictionary);
			}
		}

		internal void _readForm()
		{
			// The constructor never leaves this null; only the internal CosDictionary setter
			// could.
			if (_acrofotmDictionary == null)
			{
				return;
			}

			// The collection is rebuilt from scratch on each read.
			_fields.Clear();
			var fields = _acrofotmDictionary[PdfNames.Fields] as PdfCosArray;
			for (int i = 0; fields != null && i < fields.Length; i++)
			{
				PdfCosDictionary dict;
				dict = fields[i] as PdfCosDictionary;
				if (dict != null)
				{
					// Top-level fields without a Parent are linked to the AcroForm dictionary
					// itself, which gives RemoveField's upward walk a stopping point.
					if (dict[PdfNames.Parent] == null)
					{
						dict[PdfNames.Parent] = _acrofotmDictionary;
						dict.HideActivator = false;
					}
				}
			}

			if (fields != null)
			{
				AcroFormHelper.AddFields(fields, _fields);
			}

			// For each widget of each field, pages are scanned in order for the first page whose
			// Annots array holds the widget. A hit is either the same object or an indirect
			// reference whose object number equals the widget container's ClonePackage. The cost
			// grows as fields times widgets times pages.
			for (int i = 0; i < _fields.Count; i++)
			{
				PdfField field = _fields[i];
				field.Form = this;
				for (int j = 0; j < field.Widgets.Count; j++)
				{
					int pageIndex = -1;
					for (int k = 0; k < _document.Pages.Count; k++)
					{
						PdfCosDictionary pageDictionary = _document.Pages[k].ContentStreamContainer;

						var annotsArray = pageDictionary[PdfNames.Annots] as PdfCosArray;
						if (annotsArray == null)
						{
							// Annots may be an indirect reference, and it is loaded again each
							// time a page is checked for another widget.
							var annotationsReference = pageDictionary[PdfNames.Annots] as PdfCosIndirectReference;
							if (annotationsReference != null)
							{
								annotsArray = _document.ExtractDeployment.AllocateAspect.LoadObject(annotationsReference, _document.ExtractDeployment.AllocateAspect.SecurityHandler, true, "") as PdfCosArray;
							}
						}

						if (annotsArray != null)
						{
							if (annotsArray.IndexOf(field.Widgets[j].DisposeToolbar) != -1)
							{
								pageIndex = k;
								break;
							}
							else
							{
								var container = field.Widgets[j].DisposeToolbar as PdfCosDictionaryContainer;
								if (container != null)
								{
									PdfCosIndirectReference sourceReference = null;
									for (int x = 0; x < annotsArray.Length; x++)
									{
										sourceReference = annotsArray[x] as PdfCosIndirectReference;
										if (sourceReference != null)
										{
											// Only the object number is compared; the generation
											// number plays no part.
											if (sourceReference.ObjectNumber == container.ClonePackage)
											{
												pageIndex = k;
												break;
											}
										}
									}
								}
							}
						}

						// The break inside the reference scan leaves only that loop, so this check
						// ends the page scan.
						if (pageIndex != -1)
						{
							break;
						}
					}

					// A widget found on no page gets no Page and is not registered with any page's
					// Fields.
					if (pageIndex >= 0)
					{
						_document.Pages[pageIndex].Fields.CopyAction(field);
						field.Widgets[j].Page = _document.Pages[pageIndex];
					}
				}
			}

			// The Fields array is re-read and walked with hidden = false, a fresh visited set and
			// a new random non-negative key on every read.
			fields = _acrofotmDictionary[PdfNames.Fields] as PdfCosArray;
			Dictionary<PdfCosDictionary, bool> cache = new Dictionary<PdfCosDictionary, bool>();
			Random random = new Random();
			UpdateSaveState(fields, false, cache, random.Next());
		}

		internal void _flushForm()
		{
			// Drops all fields and stores a new, empty AcroForm in the catalog, so the old field
			// tree is no longer reachable from it; the calculated-field collection is left as it
			// is.
			_fields.Clear();
			_acrofotmDictionary = new PdfCosDictionaryContainer();
			_acrofotmDictionary[PdfNames.Fields] = new PdfCosArray();
			_document.ExtractDeployment.SortConnection[PdfNames.AcroForm] = _acrofotmDictionary;
		}

		/// <summary>
		/// Depth-first walk over a Fields or Kids array. It sets HideActivator to hidden on each
		/// dictionary and on its /AP's /N entry, and calls SaveOptions(hidden, saveKey) on /AP and
		/// /N. Non-dictionary entries are skipped.
		/// </summary>
		internal void UpdateSaveState(PdfCosArray fieldsArray, bool hidden, Dictionary<PdfCosDictionary, bool> visited, int saveKey)
		{
			for (int i = 0; i < fieldsArray.Length; i++)
			{
				PdfCosDictionary dict = fieldsArray[i] as PdfCosDictionary;
				// guard from converted documents where wrong references may result in cycles
				if (dict != null)
				{
					// visited makes each dictionary processed once, so a Kids cycle ends and a
					// node reachable by two paths is handled once.
					if (!visited.ContainsKey(dict))
					{
						dict.HideActivator = hidden;
						visited[dict] = true;

						// process kids if there are any
						var kidsArray = dict[PdfNames.Kids] as PdfCosArray;
						if (kidsArray != null)
						{
							UpdateSaveState(kidsArray, hidden, visited, saveKey);
						}

						// process form field appearance
						var widgetAppearance = dict[PdfNames.AP] as PdfCosDictionary;
						if (widgetAppearance != null)
						{
							widgetAppearance.SaveOptions(hidden, saveKey);
							var appearance = widgetAppearance[PdfNames.N] as PdfCosDictionary;
							if (appearance != null)
							{
								appearance.HideActivator = hidden;
								appearance.SaveOptions(hidden, saveKey);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Imports values from the specified data file using the specified data format.
		/// </summary>
		/// <param name="fileName">The data file name.</param>
		/// <param name="dataFormat">The format of the data file.</param>
		public void ImportData(string fileName, PdfFormDataFormat dataFormat)
		{
			Stream stream = null;
			try
			{
				// The file is opened read-only with readers allowed, and the finally block closes
				// it even when the import throws; the catch only rethrows.
				stream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read);
				ImportData(stream, dataFormat);
			}
			catch
			{
				throw;
			}
			finally
			{
				if (stream != null)
				{
					stream.Close();
				}
			}
		}

		/// <summary>
		/// Imports values from the specified data stream using the specified data format.
		/// </summary>
		/// <param name="stream">The data stream.</param>
		/// <param name="dataFormat">The format of the data stream.</param>
		public void ImportData(Stream stream, PdfFormDataFormat dataFormat)
		{
			// The formats are tested with separate ifs; any other format value reads nothing from
			// the stream.
			if (dataFormat == PdfFormDataFormat.FDF)
			{
				FdfFieldReader fdfSyntaxReader = FdfFieldReader.Read(stream);
				_importForm(fdfSyntaxReader);
			}
			if (dataFormat == PdfFormDataFormat.XFDF)
			{
				XfdfDocument xfdfSyntaxReader = XfdfDocument.Load(stream);
				_importForm(xfdfSyntaxReader);
			}
			if (dataFormat == PdfFormDataFormat.XML)
			{
				ImportForm(stream);
			}
		}

		internal void _importForm(FdfFieldReader fdfSyntaxReader)
		{
			// Each FDF field is matched by Name; unknown names are ignored, and a value a field
			// throws on is skipped so the remaining fields are still applied.
			for (var i = 0; i < fdfSyntaxReader.Fields.Count; i++)
			{
				var fdfField = fdfSyntaxReader.Fields[i];
				PdfField field;
				if ((field = _fields[fdfField.Name]) != null)
				{
					try
					{
						field.ChangePlugin(fdfField);
					}
					catch
					{
						// values that cannot be applied to the field are skipped
					}
				}
			}
		}

		internal void _importForm(XfdfDocument xfdfSyntaxReader)
		{
			// Matching uses each XFDF field's FullName; a null Fields list imports nothing, and
			// failures are swallowed per field.
			var xfdfDataFields = xfdfSyntaxReader.Fields;
			if (xfdfDataFields != null)
			{
				for (int i = 0; i < xfdfDataFields.Count; i++)
				{
					PdfField field;
					if ((field = _fields[xfdfDataFields[i].FullName]) != null)
					{
						try
						{
							field.JoinSymbol(xfdfDataFields[i]);
						}
						catch
						{
						}
					}
				}
			}
		}

		private void ImportForm(Stream stream)
		{
			XmlDocument xmldocument = new XmlDocument();
			xmldocument.Load(stream);

			// The root must be "fields", the element ExportXml writes; anything else is rejected
			// before any field is touched.
			if (xmldocument.Root.Name.Value != "fields")
			{
				throw new ArgumentException("The XML form data stream is not valid");
			}
			ImportXmlFields(xmldocument.Root.ChildNodes);
		}

		private void ImportXmlFields(List<XmlNode> fieldNodes)
		{
			// This is the attribute ExportXml writes when a partial name begins with a digit; here
			// it restores that name in place of the "field" element name.
			XmlName XDFAtributeName = new XmlName("xfdf:original");

			for (int i = 0; i < fieldNodes.Count; i++)
			{
				bool multiValues = false;
				// By default the node's own Content is the field's single value.
				string fieldName = fieldNodes[i].Content;
				string[] fieldValues = new string[] { fieldName };

				// Child elements named "value" replace the default with their Content strings and
				// mark the node as multi-valued.
				if (fieldNodes[i].ChildNodes.Count > 0)
				{
					var values = new List<string>();
					for (int valuesIndex = 0; valuesIndex < fieldNodes[i].ChildNodes.Count; valuesIndex++)
					{
						if (fieldNodes[i].ChildNodes[valuesIndex].Name.LocalName == "value")
						{
							values.Add(fieldNodes[i].ChildNodes[valuesIndex].Content);
						}
					}
					if (values.Count > 0)
					{
						fieldValues = values.ToArray();
						multiValues = true;
					}
				}

				var parent = fieldNodes[i].ParentNode;
				// A multi-valued node's own local name starts its full name; otherwise only
				// ancestor names are used. For
				// <fields><a><c><value>1</value><value>2</value></c></a></fields>, node c starts
				// with "c", then a gives "a.c", and "fields" ends the walk, so field "a.c" gets
				// ["1", "2"].
				var fieldNodeFullName = multiValues ? fieldNodes[i].Name.LocalName : "";
				while (parent.Name.Value != "fields")
				{
					// The dot is inserted only when a name part already exists, so the result has
					// no leading or trailing dot.
					if (fieldNodeFullName.Length > 0) fieldNodeFullName = "." + fieldNodeFullName;

					if (parent.Attributes.ContainsKey(XDFAtributeName))
					{
						fieldNodeFullName = parent.Attributes[XDFAtributeName] + fieldNodeFullName;
					}
					else
					{
						fieldNodeFullName = parent.Name.Value + fieldNodeFullName;
					}
					parent = parent.ParentNode;
				}

				PdfField field;
				// Unknown names are ignored, and values the field rejects are skipped.
				if ((field = _fields[fieldNodeFullName]) != null)
				{
					try
					{
						field.SortConnection(fieldValues);
					}
					catch
					{
					}
				}

				// Multi-valued nodes are not recursed into, so their "value" children are never
				// treated as fields.
				if (fieldNodes[i].ChildNodes != null && !multiValues)
				{
					ImportXmlFields(fieldNodes[i].ChildNodes);
				}
			}
		}

		/// <summary>
		/// Exports values to the specified data file using the specified data format.
		/// </summary>
		/// <param name="fileName">The data file name.</param>
		/// <param name="format">The format of the data file.</param>
		/// <param name="pdfFileName">The name of the PDF file.</param>
		public void ExportData(string fileName, PdfFormDataFormat format, string pdfFileName)
		{
			FileStream stream = null;
			try
			{
				// FileMode.Create replaces any existing file, and no other process may share it
				// while it is written.
				stream = new FileStream(fileName, FileMode.Create, FileAccess.Write, FileShare.None);
				ExportData(stream, format, pdfFileName);
			}
			catch
			{
				throw;
			}
			finally
			{
				if (stream != null)
				{
					stream.Close();
				}
			}
		}

		/// <summary>
		/// Exports values to the specified data stream using the specified data format.
		/// </summary>
		/// <param name="stream">The stream.</param>
		/// <param name="format">The format of the data stream.</param>
		/// <param name="pdfFileName">The name of the PDF file.</param>
		public void ExportData(Stream stream, PdfFormDataFormat format, string pdfFileName)
		{
			// As on import, any other format value writes nothing.
			if (format == PdfFormDataFormat.FDF)
			{
				ExportFdf(stream, pdfFileName);
			}
			if (format == PdfFormDataFormat.XFDF)
			{
				ExportXfdf(stream, pdfFileName);
			}
			if (format == PdfFormDataFormat.XML)
			{
				ExportXml(stream);
			}
		}

		/// <summary>
		/// Writes a small FDF file: the header, one indirect object numbered 1 holding /FDF, then a
		/// trailer whose Root points at 1 0 R. The /FDF dictionary carries /F with the PDF file
		/// name, /ID and the /Fields tree.
		/// </summary>
		private void ExportFdf(Stream stream, string pdfFileName)
		{
			PdfSaveContext fdfWriter = new PdfSaveContext(1, stream, new PassThroughSecurityHandler(), false);
			fdfWriter.ObjectOffsets = new long[2];
			PdfTokenWriter.ConnectPage(stream, "%FDF-1.2\n");
			var rootContainer = new PdfCosDictionaryContainer();
			rootContainer.PublishDirectory(fdfWriter, 1);
			PdfCosDictionary fdfDict = new PdfCosDictionary();
			fdfDict[PdfNames.F] = new PdfCosString(pdfFileName);
			PdfCosArray idArray = new PdfCosArray();
			// The same document ID is used for both entries of the /ID array.
			PdfCosRawString documentId = new PdfCosRawString(PdfValueConverter.ToHexString(_document.ID));
			idArray.Add(documentId);
			idArray.Add(documentId);
			fdfDict[PdfNames.ID] = idArray;
			PdfCosArray fieldArray = new PdfCosArray();
			fdfDict[PdfNames.Fields] = fieldArray;
			// Only /T, /Kids and /V are carried over; CopyFdfField decides which dictionaries
			// appear.
			PdfCosArray fields = _acrofotmDictionary[PdfNames.Fields] as PdfCosArray;
			if (fields != null)
			{
				for (int i = 0; i < fields.Length; i++)
				{
					PdfCosDictionary fieldObjDict = fields[i] as PdfCosDictionary;
					CopyFdfField(fieldArray, fieldObjDict);
				}
			}

			rootContainer[PdfNames.FDF] = fdfDict;

			rootContainer.Save(fdfWriter, 1);
			PdfTokenWriter.ConnectPage(stream, "trailer\n<</Root 1 0 R>>\n");
			stream.Flush();
		}

		private void CopyFdfField(PdfCosArray fieldsArray, PdfCosDictionary pdfCosDictionary)
		{
			// A dictionary without /T is skipped along with all of its kids. For field a with kids
			// b (with /V 1) and a widget lacking /T, the output is a with Kids holding only b and
			// its /V.
			PdfCosObject value = pdfCosDictionary[PdfNames.T];
			if (value != null)
			{
				PdfCosDictionary fieldDict = new PdfCosDictionary();
				fieldDict[PdfNames.T] = value;
				PdfCosArray kidsArray = pdfCosDictionary[PdfNames.Kids] as PdfCosArray;
				if (kidsArray != null)
				{
					PdfCosArray outArray = new PdfCosArray();
					fieldDict[PdfNames.Kids] = outArray;
					for (int i = 0; i < kidsArray.Length; ++i)
					{
						PdfCosDictionary kidDict = kidsArray[i] as PdfCosDictionary;
						CopyFdfField(outArray, kidDict);
					}
				}
				if (pdfCosDictionary[PdfNames.V] != null)
				{
					fieldDict[PdfNames.V] = pdfCosDictionary[PdfNames.V];
				}
				fieldsArray.Add(fieldDict);
			}
		}

		private void ExportXfdf(Stream stream, string pdfFileName)
		{
			XmlWriterSettings settings = new XmlWriterSettings();
			settings.Encoding = Encoding.UTF8;
			var writer = XmlWriter.Create(stream, settings);
			writer.WriteStartDocument();
			writer.WriteStartElement("", "xfdf", "http://ns.adobe.com/xfdf/");
			writer.WriteAttributeString("xmlns", "http://ns.adobe.com/xfdf/");

			writer.WriteStartElement("f");
			writer.WriteAttributeString("href", pdfFileName);
			writer.WriteEndElement();

			writer.WriteStartElement("ids");
			string id = PdfValueConverter.ToHexString(_document.ID);
			// Drops the first and last characters of the hex form, which the FDF export keeps in
			// its /ID array.
			id = id.Substring(1, id.Length - 2);
			writer.WriteAttributeString("original", id);

			// The modified ID is written equal to the original.
			writer.WriteAttributeString("modified", id);

			writer.WriteEndElement();

			writer.WriteStartElement("fields");

			PdfCosArray fields = _acrofotmDictionary[PdfNames.Fields] as PdfCosArray;
			if (fields != null)
			{
				for (int i = 0; i < fields.Length; i++)
				{
					PdfCosDictionary fieldObjDict = fields[i] as PdfCosDictionary;
					WriteXfdfField(writer, fieldObjDict);
				}
			}

			writer.WriteEndElement();

			writer.WriteEndElement();
			writer.Flush();
		}

		private void WriteXfdfField(XmlWriter writer, PdfCosDictionary pdfCosDictionary)
		{
			// Nested fields are written before the field's own values. An array /V gives one value
			// element per entry, and otherwise a non-empty scalar gives one. For example, a /V of
			// /Yes becomes Yes.
			string fieldName = pdfCosDictionary.SelectSolution("/T", "");
			string value = pdfCosDictionary.SelectSolution("/V", "");
			PdfCosArray values = pdfCosDictionary[PdfNames.V] as PdfCosArray;
			PdfCosArray node = pdfCosDictionary[PdfNames.Kids] as PdfCosArray;
			// Dictionaries with neither /T nor Kids, such as pure widgets, are skipped; a nameless
			// node with Kids is written with an empty name.
			if (fieldName != "" || node != null)
			{
				writer.WriteStartElement("field");
				writer.WriteAttributeString("name", fieldName);

				if (node != null)
				{
					for (int i = 0; i < node.Length; i++)
					{
						PdfCosDictionary fieldObjDict = node[i] as PdfCosDictionary;
						WriteXfdfField(writer, fieldObjDict);
					}
				}

				if (values != null)
				{
					for (int i = 0; i < values.Length; ++i)
					{
						writer.WriteStartElement("value");
						writer.WriteString(values[i].ToString());
						writer.WriteEndElement();
					}
				}
				else if (value != "")
				{
					writer.WriteStartElement("value");
					// A value starting with "/" is written without the slash, after passing
					// through PdfSyntaxHelper.CopyStream.
					if (value.StartsWith("/"))
					{
						value = value.Substring(1);
						value = PdfSyntaxHelper.UnescapeName(value);
					}
					writer.WriteString(value);
					writer.WriteEndElement();
				}
				writer.WriteEndElement();
			}
		}

		private void ExportXml(Stream stream)
		{
			XmlWriterSettings settings = new XmlWriterSettings();
			settings.Encoding = Encoding.UTF8;
			var writer = XmlWriter.Create(stream, settings);
			writer.WriteStartDocument();

			writer.WriteStartElement("fields");

			PdfCosArray fields = _acrofotmDictionary[PdfNames.Fields] as PdfCosArray;
			if (fields != null)
			{
				for (int i = 0; i < fields.Length; i++)
				{
					PdfCosDictionary fieldObjDict = fields[i] as PdfCosDictionary;
					WriteXmlField(writer, fieldObjDict);
				}
			}
			writer.WriteEndElement();
			writer.Flush();
		}

		private void WriteXmlField(XmlWriter writer, PdfCosDictionary pdfCosDictionary)
		{
			// Unlike the XFDF writer, a dictionary without /T is skipped together with its kids.
			// Each named field becomes an element named after its partial name, holding nested
			// fields and then its values.
			string fieldName = pdfCosDictionary.SelectSolution("/T", "");
			string value = pdfCosDictionary.SelectSolution("/V", "");
			PdfCosArray values = pdfCosDictionary[PdfNames.V] as PdfCosArray;
			PdfCosArray node = pdfCosDictionary[PdfNames.Kids] as PdfCosArray;
			if (fieldName != "")
			{
				// Only the first character is checked; a name like "1a" becomes a field element
				// carrying xfdf:original="1a", which ImportXmlFields reads back.
				if (Char.IsDigit(fieldName[0]))
				{
					writer.WriteStartElement("field");
					writer.WriteAttributeString("xfdf", "original", "http://ns.adobe.com/xfdf/", fieldName);
				}
				else
				{
					writer.WriteStartElement(fieldName);
				}
				if (node != null)
				{
					for (int i = 0; i < node.Length; i++)
					{
						PdfCosDictionary fieldObjDict = node[i] as PdfCosDictionary;
						WriteXmlField(writer, fieldObjDict);
					}
				}
				if (values != null)
				{
					for (int i = 0; i < values.Length; ++i)
					{
						writer.WriteStartElement("value");
						writer.WriteString(values[i].ToString());
						writer.WriteEndElement();
					}
				}
				else if (value != "")
				{
					// A value starting with "/" is written without the slash, after passing
					// through PdfSyntaxHelper.CopyStream.
					if (value.StartsWith("/"))
					{
						value = value.Substring(1);
						value = PdfSyntaxHelper.UnescapeName(value);
					}
					// A single scalar value is written as the element's text with no value
					// wrapper, which ImportXmlFields reads as the node's Content.
					writer.WriteString(value);
				}

				writer.WriteEndElement();
			}
		}

		/// <summary>
		/// Flatten all form fields in the current PDF.
		/// </summary>
		/// <remarks>Flatten operation merges widget appearances with underlying graphics stream and removes form fields from the PDF.</remarks>
		public void FlattenFields()
		{
			// tagged stays false, so every page is handled with the same argument.
			bool tagged = false;
			for (int i = 0; i < _document.Pages.Count; i++)
			{
				_document.Pages[i].DeployNode(tagged);
			}

			// The form is emptied only after every page has been handled.
			_flushForm();
		}

		/// <summary>
		/// Flatten specified field in the current PDF.
		/// </summary>
		/// <param name="field">The field which will be flattened.</param>
		/// <remarks>Flatten operation merges widget appearances with underlying graphics stream and removes form fields from the PDF.</remarks>
		public void FlattenField(PdfField field)
		{
			// Passes no parent structure element.
			FlattenField(field, null);
		}

		/// <summary>
		/// Flatten specified field in the current PDF.
		/// </summary>
		/// <param name="field">The field which will be flattened.</param>
		/// <param name="structureElement">Parent logical structure element for flattened field.</param>
		public void FlattenField(PdfField field, PdfStructureElement structureElement)
		{
			// Widgets go from last to first, which keeps the index valid should Flatten remove the
			// widget from field.Widgets. Unlike FlattenFields, this does not call _flushForm or
			// RemoveField.
			for (int i = field.Widgets.Count - 1; i >= 0; i--)
			{
				field.Widgets[i].Flatten(structureElement);
			}
		}
	}
}
