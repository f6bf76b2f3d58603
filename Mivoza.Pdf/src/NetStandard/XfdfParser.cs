/*
 * Reads an XFDF XML stream into a flat list of form field values. XfdfDocument.Load parses the
 * stream with the library's XmlDocument, then XfdfParser pulls the href of the "f" element and
 * walks the "fields" element. Nested field elements are first parsed into an XfdfFieldData tree,
 * then flattened into leaf entries whose names join the ancestor names with dots. XfdfDocument
 * keeps the resulting collection and href; both stay null when the XML lacks those elements.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Xml;

namespace Mivoza.Pdf.NetStandard
{
    /// <summary>
    /// One field entry. A leaf holds either Value (one value element) or Values (several); a parent
    /// holds Children instead.
    /// </summary>
    internal class XfdfFieldData
    {
        private string fullName;
        private string value;
        private string[] values;
        private XfdfFieldDataCollection children;

        internal XfdfFieldData(string fullName, string stringValue, string[] stringArrayValue)
        {
            this.fullName = fullName;
            this.value = stringValue;
            this.values = stringArrayValue;
        }

        internal string FullName
        {
            get { return fullName; }
            set { fullName = value; }
        }

        internal string Value
        {
            get { return this.value; }
            set { this.value = value; }
        }

        internal string[] Values
        {
            get { return values; }
            set { values = value; }
        }

        internal XfdfFieldDataCollection Children
        {
            get { return children; }
            set { children = value; }
        }
    }

    internal sealed class XfdfFieldDataCollection : List<XfdfFieldData>
    {
        /// <summary>
        /// The outer document argument is not stored.
        /// </summary>
        internal XfdfFieldDataCollection(XfdfDocument outer)
        {
        }
    }

    internal class XfdfDocument
    {
        private string fileName;
        private string href;
        private XfdfFieldDataCollection fields;

        private bool disposed = true;

        internal XfdfDocument()
            : base()
        {
            this.fileName = "";
        }

        internal XfdfDocument(Stream stream)
            : base()
        {
            this.fileName = "";
            Read(stream);
        }

        internal string FileName
        {
            get { return fileName; }
            set { fileName = value; }
        }

        internal string Href
        {
            get { return href; }
        }

        internal XfdfFieldDataCollection Fields
        {
            get { return fields; }
        }

        /// <summary>
        /// The file is opened read-only with shared read access and is disposed by Load
        /// once parsing ends.
        /// </summary>
        internal static XfdfDocument Load(string filePath)
        {
            FileStream fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read);
            return Load(filePath, fileStream);
        }

        internal static XfdfDocument Load(Stream stream)
        {
            return Load("", stream);
        }

        /// <summary>
        /// The stream is disposed whenever settingsPath is not null. This includes the empty string
        /// passed by Load(Stream), so a caller's stream is closed after loading, even when parsing
        /// throws.
        /// </summary>
        internal static XfdfDocument Load(string settingsPath, Stream stream)
        {
            XfdfDocument outer = new XfdfDocument();

            try
            {
                outer.Read(stream);
            }
            catch
            {
                throw;
            }
            finally
            {
                if (settingsPath != null)
                {
                    stream.Dispose();
                }
            }

            return outer;
        }

        public void Dispose()
        {
            Dispose(true);
        }


        protected void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                if (fileName != "")
                {
                    this.disposed = true;
                }
            }
        }

        /// <summary>
        /// Read replaces fields and href with the parser results, so a second call overwrites the
        /// first.
        /// </summary>
        protected void Read(Stream stream)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(stream);

            XfdfParser options = new XfdfParser(doc);
            options.Parse();
            fields = options.Fields;
            href = options.Href;
        }
    }

    internal class XfdfParser
    {
        private XmlDocument document;
        private XfdfFieldDataCollection fields;
        private string href;

        internal XfdfParser(XmlDocument document)
        {
            this.document = document;
        }

        internal XfdfFieldDataCollection Fields
        {
            get { return fields; }
        }

        internal string Href
        {
            get { return href; }
        }

        internal void Parse()
        {
            XmlNode tree = this.document.Root;

            //<xfdfFields><f href=""/>
            XmlNode tFld = tree.SelectSingleNode("f");
            XmlName hrefAttrib = new XmlName("href");

            if (tFld != null)
            {
                if (tFld.Attributes[hrefAttrib] != null)
                {
                    href = tFld.Attributes[hrefAttrib].Trim();
                }
            }

            // Without a "fields" element, Fields stays null rather than becoming an empty
            // collection.
            XmlNode ref1 = tree.SelectSingleNode("fields");

            if (ref1 != null)
            {
                fields = ParseFields(ref1.ChildNodes);
            }
        }

        private XfdfFieldDataCollection ParseFields(List<XmlNode> xmlNodes)
        {
            XfdfFieldDataCollection rootOptions = ParseFieldNodes(xmlNodes);
            rootOptions = FlattenFields(rootOptions);
            return rootOptions;
        }

        /// <summary>
        /// The top level accepts any child node that has a non-empty trimmed name; nested levels
        /// only look at "field" elements. A nameless node is skipped together with everything below
        /// it.
        /// </summary>
        private XfdfFieldDataCollection ParseFieldNodes(List<XmlNode> xmlNodes)
        {
            XfdfFieldDataCollection resultOptions = new XfdfFieldDataCollection(null);

            XmlName nameAttrib = new XmlName("name");

            for (int i = 0; i < xmlNodes.Count; i++)
            {
                string inneerName = "";
                string innerValue = "";

                XmlNode node = xmlNodes[i];

                //name
                if (node.Attributes[nameAttrib] != null)
                {
                    inneerName = node.Attributes[nameAttrib].Trim();
                }

                if (inneerName.Length > 0)
                {
                    // The entry is added before its children or values are read. A leaf with no
                    // value element therefore keeps Value as the empty string.
                    XfdfFieldData options = new XfdfFieldData(inneerName, innerValue, null);
                    resultOptions.Add(options);

                    // process childs
                    List<XmlNode> childNodes = node.SelectNodes("field");

                    // A node with nested fields is treated as a parent, and its own value elements
                    // are ignored.
                    if (childNodes.Count > 0)
                    {
                        options.Children = ParseFieldNodes(childNodes);
                    }
                    else
                    {
                        // get value
                        List<XmlNode> healthNodes = node.SelectNodes("value");

                        if (healthNodes.Count > 0)
                        {
                            // Two or more value elements fill Values and leave Value empty;
                            // exactly one fills Value and leaves Values null.
                            if (healthNodes.Count > 1)
                            {
                                string[] stringValue = new string[healthNodes.Count];

                                for (int j = 0; j < healthNodes.Count; j++)
                                {
                                    stringValue[j] = healthNodes[j].Content;
                                }

                                options.Values = stringValue;
                            }
                            else
                            {
                                options.Value = healthNodes[0].Content;
                            }
                        }
                    }
                }
            }

            return resultOptions;
        }

        /// <summary>
        /// Duplicate names are not merged: each occurrence produces its own flat entry, in document
        /// order.
        /// </summary>
        private XfdfFieldDataCollection FlattenFields(XfdfFieldDataCollection sourceOptions)
        {
            XfdfFieldDataCollection rootOptions = new XfdfFieldDataCollection(null);

            for (int i = 0; i < sourceOptions.Count; i++)
            {
                FlattenField(rootOptions, sourceOptions[i].FullName, sourceOptions[i]);
            }

            return rootOptions;
        }

        /// <summary>
        /// Only leaves are emitted, under their full dotted path. For example, field "a" containing
        /// field "b" with value x yields a single entry "a.b" with value x. Entry "a" itself is not
        /// emitted.
        /// </summary>
        private void FlattenField(XfdfFieldDataCollection resultOptions, string fullName, XfdfFieldData fieldOptions)
        {
            if (fieldOptions.Children != null && fieldOptions.Children.Count > 0)
            {
                for (int i = 0; i < fieldOptions.Children.Count; i++)
                {
                    FlattenField(resultOptions, fullName + "." + fieldOptions.Children[i].FullName, fieldOptions.Children[i]);
                }
            }
            else
            {
                XfdfFieldData timeOptions = new XfdfFieldData(fullName, fieldOptions.Value, fieldOptions.Values);
                resultOptions.Add(timeOptions);
            }
        }
    }
}
