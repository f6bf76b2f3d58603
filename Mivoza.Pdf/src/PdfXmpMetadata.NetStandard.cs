/*
 * Keeps an XMP metadata packet in a PDF stream and rebuilds it from the document information. The
 * public constructor makes a new Metadata/XML stream with PDF/A part "1" and conformance "B"; the
 * internal one wraps a stream that already exists. ShowServer parses the current packet, or starts
 * an empty one, and makes sure x:xmpmeta and rdf:RDF exist. It then finds or creates one
 * rdf:Description per schema, fills each from PdfDocumentInformation, and rewrites the stream as
 * UTF-8 between xpacket markers. The PDF/A and PDF/UA fields are read only when ShowServer runs,
 * so they must be set before that call.
 */
namespace Mivoza.Pdf
{
	using System;
	using System.Collections.Generic;
	using System.Text;
	using Mivoza.Pdf.Core;
	using Mivoza.Pdf.Core.Cos;
	using Mivoza.Pdf.Core.Xml;

	public class PdfXmpMetadata
	{
		/// <summary>
		/// The PDF stream that holds the packet bytes; both constructors set it, and every read and
		/// write in this class goes through it.
		/// </summary>
		private Mivoza.Pdf.Core.Cos.PdfCosStream cosStream;
		/// <summary>
		/// When true, ShowServer writes PDF/A identification, either merged into an existing
		/// extension Description or from PdfaExtensionTemplate.
		/// </summary>
		private bool pdfaCompliant;
		/// <summary>
		/// Written into pdfaid:part. It is "1" only after the public constructor; the internal
		/// constructor leaves it null until ChangePlugin sets it.
		/// </summary>
		private string pdfaPart;
		/// <summary>
		/// Written into pdfaid:conformance; it defaults to "B" in the same way as pdfaPart.
		/// </summary>
		private string pdfaConformance;
		/// <summary>
		/// When true, ShowServer adds or updates a pdfuaid Description. Clearing it later leaves an
		/// existing pdfuaid Description in place.
		/// </summary>
		private bool pdfuaCompliant;
		#region Properties
		/// <summary>
		/// Gives callers the wrapped stream itself, so changes to it and to this object affect the
		/// same bytes.
		/// </summary>
		internal Mivoza.Pdf.Core.Cos.PdfCosStream SplitQueue
		{
			get { return this.cosStream; }
		}
		/// <summary>
		/// Reads and writes pdfaCompliant.
		/// </summary>
		internal bool PublishServer
		{
			get { return this.pdfaCompliant; }
			set { this.pdfaCompliant = value; }
		}
		/// <summary>
		/// Reads and writes pdfaPart.
		/// </summary>
		internal string ChangePlugin
		{
			get { return this.pdfaPart; }
			set { this.pdfaPart = value; }
		}
		/// <summary>
		/// Reads and writes pdfaConformance.
		/// </summary>
		internal string JoinSymbol
		{
			get { return this.pdfaConformance; }
			set { this.pdfaConformance = value; }
		}
		/// <summary>
		/// Reads and writes pdfuaCompliant.
		/// </summary>
		internal bool SortConnection
		{
			get { return this.pdfuaCompliant; }
			set { this.pdfuaCompliant = value; }
		}
		/// <summary>
		/// Two rdf:Description blocks added as raw text when no extension Description exists: the
		/// pdfaExtension schema declarations, then a pdfaid Description. string.Format puts
		/// pdfaPart into {0} and pdfaConformance into {1}.
		/// </summary>
		private const string PdfaExtensionTemplate = "<rdf:Description rdf:about=\"\"\r\n    xmlns:pdfaExtension=\"http://www.aiim.org/pdfa/ns/extension/\"    xmlns:pdfaSchema=\"http://www.aiim.org/pdfa/ns/schema#\"    xmlns:pdfaProperty=\"http://www.aiim.org/pdfa/ns/property#\">\r\n<pdfaExtension:schemas>\r\n   <rdf:Bag>\r\n      <rdf:li rdf:parseType=\"Resource\">\r\n         <pdfaSchema:namespaceURI>http://ns.adobe.com/pdf/1.3/</pdfaSchema:namespaceURI>\r\n         <pdfaSchema:prefix>pdf</pdfaSchema:prefix>\r\n         <pdfaSchema:schema>Adobe PDF Schema</pdfaSchema:schema>\r\n         <pdfaSchema:property>\r\n            <rdf:Seq>\r\n               <rdf:li rdf:parseType=\"Resource\">\r\n                  <pdfaProperty:category>internal</pdfaProperty:category>\r\n                  <pdfaProperty:description>A name object indicating whether the document has been modified to include trapping information</pdfaProperty:description>\r\n                  <pdfaProperty:name>Trapped</pdfaProperty:name>\r\n                  <pdfaProperty:valueType>Text</pdfaProperty:valueType>\r\n               </rdf:li>\r\n            </rdf:Seq>\r\n         </pdfaSchema:property>\r\n      </rdf:li>\r\n      <rdf:li rdf:parseType=\"Resource\">\r\n         <pdfaSchema:namespaceURI>http://ns.adobe.com/xap/1.0/mm/</pdfaSchema:namespaceURI>\r\n         <pdfaSchema:prefix>xmpMM</pdfaSchema:prefix>\r\n         <pdfaSchema:schema>XMP Media Management Schema</pdfaSchema:schema>\r\n         <pdfaSchema:property>\r\n            <rdf:Seq>\r\n               <rdf:li rdf:parseType=\"Resource\">\r\n                  <pdfaProperty:category>internal</pdfaProperty:category>\r\n                  <pdfaProperty:description>UUID based identifier for specific incarnation of a document</pdfaProperty:description>\r\n                  <pdfaProperty:name>InstanceID</pdfaProperty:name>\r\n                  <pdfaProperty:valueType>URI</pdfaProperty:valueType>\r\n               </rdf:li>\r\n            </rdf:Seq>\r\n         </pdfaSchema:property>\r\n      </rdf:li>\r\n      <rdf:li rdf:parseType=\"Resource\">\r\n         <pdfaSchema:namespaceURI>http://www.aiim.org/pdfa/ns/id/</pdfaSchema:namespaceURI>\r\n         <pdfaSchema:prefix>pdfaid</pdfaSchema:prefix>\r\n         <pdfaSchema:schema>PDF/A ID Schema</pdfaSchema:schema>\r\n         <pdfaSchema:property>\r\n            <rdf:Seq>\r\n               <rdf:li rdf:parseType=\"Resource\">\r\n                  <pdfaProperty:category>internal</pdfaProperty:category>\r\n                  <pdfaProperty:description>Part of PDF/A standard</pdfaProperty:description>\r\n                  <pdfaProperty:name>part</pdfaProperty:name>\r\n                  <pdfaProperty:valueType>Integer</pdfaProperty:valueType>\r\n               </rdf:li>\r\n               <rdf:li rdf:parseType=\"Resource\">\r\n                  <pdfaProperty:category>internal</pdfaProperty:category>\r\n                  <pdfaProperty:description>Amendment of PDF/A standard</pdfaProperty:description>\r\n                  <pdfaProperty:name>amd</pdfaProperty:name>\r\n                  <pdfaProperty:valueType>Text</pdfaProperty:valueType>\r\n               </rdf:li>\r\n               <rdf:li rdf:parseType=\"Resource\">\r\n                  <pdfaProperty:category>internal</pdfaProperty:category>\r\n                  <pdfaProperty:description>Conformance level of PDF/A standard</pdfaProperty:description>\r\n                  <pdfaProperty:name>conformance</pdfaProperty:name>\r\n                  <pdfaProperty:valueType>Text</pdfaProperty:valueType>\r\n               </rdf:li>\r\n            </rdf:Seq>\r\n         </pdfaSchema:property>\r\n      </rdf:li>\r\n   </rdf:Bag>\r\n</pdfaExtension:schemas>\r\n</rdf:Description>\r\n<rdf:Description rdf:about=\"\" xmlns:pdfaid=\"http://www.aiim.org/pdfa/ns/id/\">\r\n    <pdfaid:part>{0}</pdfaid:part>\r\n    <pdfaid:conformance>{1}</pdfaid:conformance>\r\n</rdf:Description>\r\n";
		/// <summary>
		/// Its value becomes the content of pdfuaid:part in UpdatePdfuaIdSchema.
		/// </summary>
		internal string DisconnectServer
		{
			get { return this.auxiliaryValue1; }
			set { this.auxiliaryValue1 = value; }
		}
		private string auxiliaryValue1;
		internal string SearchOutline
		{
			get { return this.auxiliaryValue2; }
			set { this.auxiliaryValue2 = value; }
		}
		private string auxiliaryValue2;
		internal string AllocateAspect
		{
			get { return this.auxiliaryValue3; }
			set { this.auxiliaryValue3 = value; }
		}
		private string auxiliaryValue3;
		#endregion

		#region Methods
		public PdfXmpMetadata()
		{
			// The Type and Subtype entries mark the stream as XML metadata.
			this.cosStream = new Mivoza.Pdf.Core.Cos.PdfCosStream();
			this.cosStream[Mivoza.Pdf.Core.PdfNames.Type] = (PdfCosObject) Mivoza.Pdf.Core.PdfNames.Metadata;
			this.cosStream[Mivoza.Pdf.Core.PdfNames.Subtype] = (PdfCosObject) Mivoza.Pdf.Core.PdfNames.XML;

			// A fresh, empty block stream has length 0, so the first ShowServer call skips parsing
			// and builds the whole tree from scratch.
			this.cosStream.InternalStream = new Mivoza.Pdf.Core.PdfBlockStream();

			// Defaults used by the PDF/A branch of ShowServer when the caller does not set them.
			this.pdfaPart = "1";
			this.pdfaConformance = "B";
		}

		/// <summary>
		/// Wraps a stream taken from an existing document; its current bytes become the input that
		/// ShowServer parses.
		/// </summary>
		internal PdfXmpMetadata(Mivoza.Pdf.Core.Cos.PdfCosStream cosStream)
		{
			this.cosStream = cosStream;
		}

		public string Metadata
		{
			get
			{
				// DecodedStream gives the content after the stream's filters are applied, so the
				// text is readable even when the stored bytes are compressed.
				var data = (cosStream.DecodedStream as PdfBlockStream).ToArray();
				return Encoding.UTF8.GetString(data, 0, data.Length);
			}
			set
			{
				// A null value is stored as an empty stream and not rejected.
				if (value == null)
				{
					value = "";
				}

				byte[] textBytes = Encoding.UTF8.GetBytes(value);

				cosStream[Mivoza.Pdf.Core.PdfNames.Filter] = null; // remove compression filter

				// Truncating first matters: writing 200 new bytes over a 500-byte packet without
				// it would leave the last 300 old bytes behind.
				cosStream.InternalStream.SetLength(0L);

				cosStream.InternalStream.Write(textBytes, 0, textBytes.Length);
			}
		}

		/// <summary>
		/// Merges the document information into the existing packet, so elements it does not touch
		/// survive the rewrite. Any exception is caught and discarded. The stream is cleared only
		/// after the tree is complete, so a failure while parsing or building leaves the old bytes
		/// in place.
		/// </summary>
		internal void ShowServer(PdfDocumentInformation documentInformation)
		{
			XmlDocument xmpDocument = new XmlDocument();
			XmlDocument loadedDocument = new XmlDocument();

			try
			{
				XmlNameCache nameCache = new XmlNameCache();

				// Parsing happens only when there are stored bytes; an empty stream goes straight
				// to building a new root.
				if (this.cosStream.InternalStream.Length > 0L)
				{
					loadedDocument.Load(this.cosStream.DecodedStream);

					if (loadedDocument.Root != null)
					{
						// A root that is already x:xmpmeta is used as it is; any other root stays
						// in loadedDocument so it can be wrapped below.
						if (loadedDocument.Root.Name.LocalName == "xmpmeta")
						{
							xmpDocument = loadedDocument;
							// Setting this to null stops the wrapping branch below from adding the
							// reused root as a child of itself.
							loadedDocument = null;
						}
					}
				}

				// Root is null when the stream was empty, the parse produced no root, or the root
				// was not xmpmeta.
				if (xmpDocument.Root == null)
				{
					xmpDocument.Root = new XmlNode(nameCache.GetName("x:xmpmeta"));

					xmpDocument.Root.Attributes = new Dictionary<XmlName, string>();
					xmpDocument.Root.Attributes[nameCache.GetName("xmlns:x")] = "adobe:ns:meta/";
					xmpDocument.Root.XmlNamespace = nameCache.GetName("xmlns:x");

					if (loadedDocument != null)
					{
						if (loadedDocument.Root != null)
						{
							// The loaded root is moved under the new x:xmpmeta, so a packet whose
							// root was rdf:RDF is found by the lookup that follows.
							xmpDocument.Root.ChildNodes.Add(loadedDocument.Root);
							loadedDocument.Root.ParentNode = xmpDocument.Root;
							loadedDocument = null;
						}
					}
				}

				XmlNode rdfNode = xmpDocument.Root.SelectSingleNode("rdf:RDF");
				if (rdfNode == null)
				{
					rdfNode = new XmlNode(nameCache.GetName("rdf:RDF"));
					rdfNode.Attributes = new Dictionary<XmlName, string>();
					rdfNode.Attributes[nameCache.GetName("xmlns:rdf")] = "http://www.w3.org/1999/02/22-rdf-syntax-ns#";
					rdfNode.XmlNamespace = nameCache.GetName("xmlns:rdf");
					xmpDocument.Root.ChildNodes.Add(rdfNode);
					rdfNode.ParentNode = xmpDocument.Root;
				}

				// Each schema is found by the rdf:Description carrying its xmlns declaration, so
				// each lives in its own Description. dc:format is added only when the Description
				// is created, never to one that already exists.
				XmlNode dcNode = rdfNode.SelectSingleNode("rdf:Description", "xmlns:dc", (string)null);
				if (dcNode == null)
				{
					dcNode = new XmlNode(nameCache.GetName("rdf:Description"));
					dcNode.Attributes = new Dictionary<XmlName, string>();
					dcNode.Attributes[nameCache.GetName("rdf:about")] = "";
					dcNode.Attributes[nameCache.GetName("xmlns:dc")] = "http://purl.org/dc/elements/1.1/";
					rdfNode.ChildNodes.Add(dcNode);
					dcNode.ParentNode = rdfNode;

					XmlNode formatNode = new XmlNode(nameCache.GetName("dc:format"));
					formatNode.Content = "application/pdf";
					dcNode.ChildNodes.Add(formatNode);
					formatNode.ParentNode = dcNode;
				}
				UpdateDublinCoreSchema(dcNode, nameCache, documentInformation);

				// Same find-or-create step for the PDF schema namespace, followed by its update.
				XmlNode pdfNode = rdfNode.SelectSingleNode("rdf:Description", "xmlns:pdf", (string)null);
				if (pdfNode == null)
				{
					pdfNode = new XmlNode(nameCache.GetName("rdf:Description"));
					pdfNode.Attributes = new Dictionary<XmlName, string>();
					pdfNode.Attributes[nameCache.GetName("rdf:about")] = "";
					pdfNode.Attributes[nameCache.GetName("xmlns:pdf")] = "http://ns.adobe.com/pdf/1.3/";
					rdfNode.ChildNodes.Add(pdfNode);
					pdfNode.ParentNode = rdfNode;
				}
				UpdatePdfSchema(pdfNode, nameCache, documentInformation);

				// Same step for the XMP basic schema, which holds the tool name and the dates.
				XmlNode xmpNode = rdfNode.SelectSingleNode("rdf:Description", "xmlns:xmp", (string)null);
				if (xmpNode == null)
				{
					xmpNode = new XmlNode(nameCache.GetName("rdf:Description"));
					xmpNode.Attributes = new Dictionary<XmlName, string>();
					xmpNode.Attributes[nameCache.GetName("rdf:about")] = "";
					xmpNode.Attributes[nameCache.GetName("xmlns:xmp")] = "http://ns.adobe.com/xap/1.0/";
					rdfNode.ChildNodes.Add(xmpNode);
					xmpNode.ParentNode = rdfNode;
				}
				UpdateXmpBasicSchema(xmpNode, nameCache, documentInformation);

				if (pdfuaCompliant)
				{
					XmlNode pdfuaNode = rdfNode.SelectSingleNode("rdf:Description", "xmlns:pdfuaid", (string)null);
					if (pdfuaNode == null)
					{
						pdfuaNode = new XmlNode(nameCache.GetName("rdf:Description"));
						pdfuaNode.Attributes = new Dictionary<XmlName, string>();
						pdfuaNode.Attributes[nameCache.GetName("rdf:about")] = "";
						pdfuaNode.Attributes[nameCache.GetName("xmlns:pdfuaid")] = "http://www.aiim.org/pdfua/ns/id/";
						rdfNode.ChildNodes.Add(pdfuaNode);
						pdfuaNode.ParentNode = rdfNode;
					}

					UpdatePdfuaIdSchema(pdfuaNode, nameCache);
				}

				if (pdfaCompliant)
				{
					// After a round trip, the Description that the template produced is parsed
					// normally and found here. Any separate pdfaid Description is then removed,
					// and part and conformance are written into the extension Description instead.
					// The ReferenceEquals check keeps a single Description that declares both
					// namespaces from removing itself.
					XmlNode extensionNode = rdfNode.SelectSingleNode("rdf:Description", "xmlns:pdfaExtension", (string)null);
					if (extensionNode != null)
					{
						XmlNode pdfaIdNode = rdfNode.SelectSingleNode("rdf:Description", "xmlns:pdfaid", (string)null);
						if (pdfaIdNode != null)
						{
							if (!object.ReferenceEquals(pdfaIdNode, extensionNode))
							{
								rdfNode.ChildNodes.Remove(pdfaIdNode);
							}
						}
						UpdatePdfaIdSchema(extensionNode, nameCache);
					}
					else
					{
						// The template goes in as raw text, so the formatted part and conformance
						// values are inserted without XML processing.
						extensionNode = new XmlRawNode(string.Format(PdfaExtensionTemplate, pdfaPart, pdfaConformance));
						rdfNode.ChildNodes.Add(extensionNode);
						extensionNode.ParentNode = rdfNode;
					}
				}

				// The stream is cleared only now, after every node has been updated.
				this.cosStream.InternalStream.SetLength(0L);
				// The packet is written as plain UTF-8, so a filter of the loaded stream no longer applies.
				this.cosStream[Mivoza.Pdf.Core.PdfNames.Filter] = null;

				// The xpacket begin marker must come before any XML, which is why the writer is
				// created only after it.
				Mivoza.Pdf.NetStandard.PdfTokenWriter.ConnectPage(this.cosStream.InternalStream, "<?xpacket begin=\"\" id=\"W5M0MpCehiHzreSzNTczkc9d\"?>\r\n");

				System.Xml.XmlWriterSettings settings = new System.Xml.XmlWriterSettings();
				settings.Encoding = System.Text.Encoding.UTF8;
				settings.Indent = true;
				// OmitXmlDeclaration keeps the xpacket instruction first in the stream. With
				// CheckCharacters off, characters that are not valid in XML are written instead of
				// making the writer throw.
				settings.CheckCharacters = false;
				settings.OmitXmlDeclaration = true;

				var writer = System.Xml.XmlWriter.Create(this.cosStream.InternalStream, settings);

				xmpDocument.Root.Save(writer);

				// The writer buffers output, so it must be flushed before the end marker;
				// otherwise the marker would land ahead of the XML tail.
				writer.Flush();

				// end="w" marks the packet as writable in place, as XMP defines it.
				Mivoza.Pdf.NetStandard.PdfTokenWriter.ConnectPage(this.cosStream.InternalStream, "\r\n<?xpacket end=\"w\"?>");
			}
			catch
			{
			}
		}

		/// <summary>
		/// Title and description are rebuilt as an rdf:Alt with one x-default entry. Clearing the
		/// children first drops any other language alternatives the packet held. Author becomes a
		/// single rdf:Seq entry.
		/// </summary>
		private void UpdateDublinCoreSchema(XmlNode descriptionNode, XmlNameCache nameCache, PdfDocumentInformation documentInformation)
		{
			XmlNode titleNode = descriptionNode.SelectSingleNode("dc:title");
			if (titleNode == null)
			{
				titleNode = new XmlNode(nameCache.GetName("dc:title"));
				descriptionNode.ChildNodes.Add(titleNode);
				titleNode.ParentNode = descriptionNode;
			}
			titleNode.ChildNodes.Clear();
			XmlNode containerNode = new XmlNode(nameCache.GetName("rdf:Alt"));
			titleNode.ChildNodes.Add(containerNode);
			containerNode.ParentNode = titleNode;
			XmlNode itemNode = new XmlNode(nameCache.GetName("rdf:li"));
			containerNode.ChildNodes.Add(itemNode);
			itemNode.ParentNode = containerNode;
			itemNode.Attributes = new Dictionary<XmlName, string>();
			itemNode.Attributes[nameCache.GetName("xml:lang")] = "x-default";
			itemNode.Content = documentInformation.Title;

			XmlNode subjectDescriptionNode = descriptionNode.SelectSingleNode("dc:description");
			if (subjectDescriptionNode == null)
			{
				subjectDescriptionNode = new XmlNode(nameCache.GetName("dc:description"));
				descriptionNode.ChildNodes.Add(subjectDescriptionNode);
				subjectDescriptionNode.ParentNode = descriptionNode;
			}
			subjectDescriptionNode.ChildNodes.Clear();
			containerNode = new XmlNode(nameCache.GetName("rdf:Alt"));
			subjectDescriptionNode.ChildNodes.Add(containerNode);
			containerNode.ParentNode = subjectDescriptionNode;
			itemNode = new XmlNode(nameCache.GetName("rdf:li"));
			containerNode.ChildNodes.Add(itemNode);
			itemNode.ParentNode = containerNode;
			itemNode.Attributes = new Dictionary<XmlName, string>();
			itemNode.Attributes[nameCache.GetName("xml:lang")] = "x-default";
			itemNode.Content = documentInformation.Subject;

			// An empty Keywords string leaves any existing dc:subject untouched instead of
			// clearing it.
			if (documentInformation.Keywords.Length > 0)
			{
				XmlNode keywordsNode = descriptionNode.SelectSingleNode("dc:subject");
				if (keywordsNode == null)
				{
					keywordsNode = new XmlNode(nameCache.GetName("dc:subject"));
					descriptionNode.ChildNodes.Add(keywordsNode);
					keywordsNode.ParentNode = descriptionNode;
				}
				keywordsNode.ChildNodes.Clear();
				XmlNode bagNode = new XmlNode(nameCache.GetName("rdf:Bag"));
				keywordsNode.ChildNodes.Add(bagNode);
				bagNode.ParentNode = keywordsNode;
				// Both comma and semicolon separate keywords; for example "pdf, xmp;report" gives
				// "pdf", " xmp" and "report", trimmed into three rdf:li items. Because Split keeps
				// empty entries, "a,,b" yields an empty middle item.
				string[] keywords = documentInformation.Keywords.Split(',', ';');
				for (int i = 0; i < keywords.Length; i++)
				{
					itemNode = new XmlNode(nameCache.GetName("rdf:li"));
					bagNode.ChildNodes.Add(itemNode);
					itemNode.ParentNode = bagNode;
					itemNode.Content = keywords[i].Trim();
				}
			}

			XmlNode creatorNode = descriptionNode.SelectSingleNode("dc:creator");
			if (creatorNode == null)
			{
				creatorNode = new XmlNode(nameCache.GetName("dc:creator"));
				descriptionNode.ChildNodes.Add(creatorNode);
				creatorNode.ParentNode = descriptionNode;
			}
			creatorNode.ChildNodes.Clear();
			// The whole Author string goes into one rdf:Seq entry, without splitting it into
			// several authors.
			containerNode = new XmlNode(nameCache.GetName("rdf:Seq"));
			creatorNode.ChildNodes.Add(containerNode);
			containerNode.ParentNode = creatorNode;
			itemNode = new XmlNode(nameCache.GetName("rdf:li"));
			containerNode.ChildNodes.Add(itemNode);
			itemNode.ParentNode = containerNode;
			itemNode.Content = documentInformation.Author;

		}

		/// <summary>
		/// Keywords is stored here as one flat string, unlike the split bag under dc:subject.
		/// Producer is copied as it is.
		/// </summary>
		private void UpdatePdfSchema(XmlNode descriptionNode, XmlNameCache nameCache, PdfDocumentInformation documentInformation)
		{
			XmlNode keywordsNode = descriptionNode.SelectSingleNode("pdf:Keywords");
			if (keywordsNode == null)
			{
				keywordsNode = new XmlNode(nameCache.GetName("pdf:Keywords"));
				descriptionNode.ChildNodes.Add(keywordsNode);
				keywordsNode.ParentNode = descriptionNode;
			}
			keywordsNode.Content = documentInformation.Keywords;

			XmlNode producerNode = descriptionNode.SelectSingleNode("pdf:Producer");
			if (producerNode == null)
			{
				producerNode = new XmlNode(nameCache.GetName("pdf:Producer"));
				descriptionNode.ChildNodes.Add(producerNode);
				producerNode.ParentNode = descriptionNode;
			}
			producerNode.Content = documentInformation.Producer;
		}

		/// <summary>
		/// CreatorTool receives the Creator field. Both dates are formatted by FormatIsoDate and
		/// overwritten on every rebuild.
		/// </summary>
		private void UpdateXmpBasicSchema(XmlNode descriptionNode, XmlNameCache nameCache, PdfDocumentInformation documentInformation)
		{
			XmlNode creatorToolNode = descriptionNode.SelectSingleNode("xmp:CreatorTool");
			if (creatorToolNode == null)
			{
				creatorToolNode = new XmlNode(nameCache.GetName("xmp:CreatorTool"));
				descriptionNode.ChildNodes.Add(creatorToolNode);
				creatorToolNode.ParentNode = descriptionNode;
			}
			creatorToolNode.Content = documentInformation.Creator;

			XmlNode createDateNode = descriptionNode.SelectSingleNode("xmp:CreateDate");
			if (createDateNode == null)
			{
				createDateNode = new XmlNode(nameCache.GetName("xmp:CreateDate"));
				descriptionNode.ChildNodes.Add(createDateNode);
				createDateNode.ParentNode = descriptionNode;
			}
			createDateNode.Content = Mivoza.Pdf.NetStandard.PdfValueConverter.FormatIsoDate(documentInformation.CreationDate);

			XmlNode modifyDateNode = descriptionNode.SelectSingleNode("xmp:ModifyDate");
			if (modifyDateNode == null)
			{
				modifyDateNode = new XmlNode(nameCache.GetName("xmp:ModifyDate"));
				descriptionNode.ChildNodes.Add(modifyDateNode);
				modifyDateNode.ParentNode = descriptionNode;
			}
			modifyDateNode.Content = Mivoza.Pdf.NetStandard.PdfValueConverter.FormatIsoDate(documentInformation.ModifyDate);
		}

		/// <summary>
		/// The namespace is set on the Description itself, and part comes from auxiliaryValue1
		/// (DisconnectServer).
		/// </summary>
		private void UpdatePdfuaIdSchema(XmlNode descriptionNode, XmlNameCache nameCache)
		{
			SetNamespaceAttribute(descriptionNode, "pdfuaid", "http://www.aiim.org/pdfua/ns/id/", nameCache);
			SetChildNodeContent(descriptionNode, "pdfuaid:part", auxiliaryValue1, nameCache);
		}

		/// <summary>
		/// Works on the extension Description, adding the pdfaid, pdfaSchema and pdfaProperty
		/// declarations to it before writing part and conformance.
		/// </summary>
		private void UpdatePdfaIdSchema(XmlNode descriptionNode, XmlNameCache nameCache)
		{

			SetNamespaceAttribute(descriptionNode, "pdfaid", "http://www.aiim.org/pdfa/ns/id/", nameCache);
			SetNamespaceAttribute(descriptionNode, "pdfaSchema", "http://www.aiim.org/pdfa/ns/schema#", nameCache);
			SetNamespaceAttribute(descriptionNode, "pdfaProperty", "http://www.aiim.org/pdfa/ns/property#", nameCache);

			SetChildNodeContent(descriptionNode, "pdfaid:part", pdfaPart, nameCache);

			SetChildNodeContent(descriptionNode, "pdfaid:conformance", pdfaConformance, nameCache);

			// Makes sure pdfaExtension:schemas exists; a newly created one is left empty.
			GetOrCreateChildNode(descriptionNode, "pdfaExtension:schemas", nameCache);
		}

		/// <summary>
		/// Attributes must already be a dictionary. After this call the declaration always holds
		/// namespaceUri, whether it was missing or held another value.
		/// </summary>
		private void SetNamespaceAttribute(XmlNode node, string prefix, string namespaceUri, XmlNameCache nameCache)
		{
			XmlName attributeName = nameCache.GetName("xmlns:" + prefix);
			if (node.Attributes.ContainsKey(attributeName))
			{
				if (node.Attributes[attributeName] != namespaceUri)
				{
					node.Attributes[attributeName] = namespaceUri;
				}
			}
			else
			{
				node.Attributes[attributeName] = namespaceUri;
			}
		}

		/// <summary>
		/// Returns the first existing child with the given name, or appends a new one, so repeated
		/// calls never create duplicates.
		/// </summary>
		private XmlNode GetOrCreateChildNode(XmlNode parentNode, string name, XmlNameCache nameCache)
		{
			XmlNode childNode = parentNode.SelectSingleNode(name);
			if (childNode == null)
			{
				childNode = new XmlNode(nameCache.GetName(name));
				parentNode.ChildNodes.Add(childNode);
				childNode.ParentNode = parentNode;
			}
			return childNode;
		}

		/// <summary>
		/// Replaces the child's content entirely; a null content value is passed through unchanged.
		/// </summary>
		private XmlNode SetChildNodeContent(XmlNode parentNode, string name, string content, XmlNameCache nameCache)
		{
			XmlNode childNode = GetOrCreateChildNode(parentNode, name, nameCache);
			childNode.Content = content;
			return childNode;
		}

		#endregion
	}
}
