using System;
using System.Collections.Generic;
using System.IO;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Xml;

namespace Mivoza.Pdf.NetStandard
{
    /// <summary>
    /// Holds one parsed field entry. A single value goes in one member and several values in the
    /// array. Children are held only before flattening.
    /// </summary>
    internal class ServerOptions
    {
        private string fullName;
        private string value;
        private string[] values;
        private IconAttribute children;

        internal ServerOptions(string fullName, string stringValue, string[] stringArrayValue)
        {
            this.fullName = fullName;
            this.value = stringValue;
            this.values = stringArrayValue;
        }

        internal string SearchPartition
        {
            get { return fullName; }
            set { fullName = value; }
        }

        internal string UpdateAspect
        {
            get { return this.value; }
            set { this.value = value; }
        }

        internal string[] CopyStream
        {
            get { return values; }
            set { values = value; }
        }

        internal IconAttribute CopyAction
        {
            get { return children; }
            set { children = value; }
        }
    }

    internal sealed class IconAttribute : List<ServerOptions>
    {
        internal IconAttribute(DiskSerializer outer)
        {
        }
    }

    internal class DiskSerializer
    {
        private string fileName;
        private string href;
        private IconAttribute fields;

        private bool disposed = true;

        internal DiskSerializer()
            : base()
        {
            this.fileName = "";
        }

        internal DiskSerializer(Stream stream)
            : base()
        {
            this.fileName = "";
            PublishServer(stream);
        }

        internal string SearchPartition
        {
            get { return fileName; }
            set { fileName = value; }
        }

        internal string UpdateAspect
        {
            get { return href; }
        }

        internal IconAttribute CopyStream
        {
            get { return fields; }
        }

        /// <summary>
        /// The file is opened read-only with shared read access and is disposed by SplitControl
        /// once parsing ends.
        /// </summary>
        internal static DiskSerializer CopyAction(string filePath)
        {
            FileStream fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read);
            return SplitControl(filePath, fileStream);
        }

        internal static DiskSerializer SplitControl(Stream stream)
        {
            return SplitControl("", stream);
        }

        /// <summary>
        /// The stream is disposed in finally whenever settingsPath is non-null, which includes the
        /// "" overload. This happens even when parsing throws.
        /// </summary>
        internal static DiskSerializer SplitControl(string settingsPath, Stream stream)
        {
            DiskSerializer outer = new DiskSerializer();

            try
            {
                outer.PublishServer(stream);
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

        public void QuoteResource()
        {
            SplitQueue(true);
        }


        protected void SplitQueue(bool disposing)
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
        /// The whole document is loaded before reading. The fields stay null when no "fields"
        /// element exists.
        /// </summary>
        protected void PublishServer(Stream stream)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(stream);

            PathSettings options = new PathSettings(doc);
            options.UpdateAspect();
            fields = options.SearchPlugin;
            href = options.SearchPartition;
        }
    }

    internal class PathSettings
    {
        private XmlDocument document;
        private IconAttribute fields;
        private string href;

        internal PathSettings(XmlDocument document)
        {
            this.document = document;
        }

        internal IconAttribute SearchPlugin
        {
            get { return fields; }
        }

        internal string SearchPartition
        {
            get { return href; }
        }

        /// <summary>
        /// href comes from the trimmed attribute of the "f" element and stays null when absent.
        /// </summary>
        internal void UpdateAspect()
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

            XmlNode ref1 = tree.SelectSingleNode("fields");

            if (ref1 != null)
            {
                fields = ParseFields(ref1.ChildNodes);
            }
        }

        private IconAttribute ParseFields(List<XmlNode> xmlNodes)
        {
            IconAttribute rootOptions = ParseFieldNodes(xmlNodes);
            rootOptions = FlattenFields(rootOptions);
            return rootOptions;
        }

        /// <summary>
        /// Nodes without a non-empty name are skipped together with their children. A node that has
        /// "field" children takes only the children and ignores its own values. One "value" sets
        /// the single value; several fill the array and leave the single value as "".
        /// </summary>
        private IconAttribute ParseFieldNodes(List<XmlNode> xmlNodes)
        {
            IconAttribute resultOptions = new IconAttribute(null);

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
                    ServerOptions options = new ServerOptions(inneerName, innerValue, null);
                    resultOptions.Add(options);

                    // process childs
                    List<XmlNode> childNodes = node.SelectNodes("field");

                    if (childNodes.Count > 0)
                    {
                        options.CopyAction = ParseFieldNodes(childNodes);
                    }
                    else
                    {
                        // get value
                        List<XmlNode> healthNodes = node.SelectNodes("value");

                        if (healthNodes.Count > 0)
                        {
                            if (healthNodes.Count > 1)
                            {
                                string[] stringValue = new string[healthNodes.Count];

                                for (int j = 0; j < healthNodes.Count; j++)
                                {
                                    stringValue[j] = healthNodes[j].Content;
                                }

                                options.CopyStream = stringValue;
                            }
                            else
                            {
                                options.UpdateAspect = healthNodes[0].Content;
                            }
                        }
                    }
                }
            }

            return resultOptions;
        }

        /// <summary>
        /// Only leaves are kept, each named by its dotted path. A leaf c inside b inside a becomes
        /// "a.b.c", and a parent adds no entry of its own. Duplicate names are kept in document
        /// order.
        /// </summary>
        private IconAttribute FlattenFields(IconAttribute sourceOptions)
        {
            IconAttribute rootOptions = new IconAttribute(null);

            for (int i = 0; i < sourceOptions.Count; i++)
            {
                FlattenField(rootOptions, sourceOptions[i].SearchPartition, sourceOptions[i]);
            }

            return rootOptions;
        }

        /// <summary>
        /// Recursion depth equals the nesting depth of the fields.
        /// </summary>
        private void FlattenField(IconAttribute resultOptions, string fullName, ServerOptions fieldOptions)
        {
            if (fieldOptions.CopyAction != null && fieldOptions.CopyAction.Count > 0)
            {
                for (int i = 0; i < fieldOptions.CopyAction.Count; i++)
                {
                    FlattenField(resultOptions, fullName + "." + fieldOptions.CopyAction[i].SearchPartition, fieldOptions.CopyAction[i]);
                }
            }
            else
            {
                ServerOptions timeOptions = new ServerOptions(fullName, fieldOptions.UpdateAspect, fieldOptions.CopyStream);
                resultOptions.Add(timeOptions);
            }
        }
    }
}
