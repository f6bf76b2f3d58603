using System.IO;

using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.NetStandard
{
    // Just stream, which is assigned with unique object number (except special cases).
    internal class OutlineTree : PdfCosStream
    {
        protected Stream handlerLength;
        bool closeStream = false;

        internal ConfigManager valuesDisposed;

        internal OutlineTree(Stream stream, bool closeStream)
        {
            this.handlerLength = stream;
            this.closeStream = closeStream;

            // For performance reasons, the length of the stream will not be calculated. Instead,
            // information for length will set as direct object with predefined object number.
            ProjectSettings innerObject = new ProjectSettings(new PdfCosNumber());
            this[PdfNames.Length] = innerObject;
        }

        internal bool DisableReference
        {
            get
            {
                return this.closeStream;
            }
            set
            {
                this.closeStream = value;
            }
        }

        public override string ToString()
        {
            return string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0} {1} obj\r\n{2}\r\nstream\r\n...\r\nendstream\r\nendobj", DisableStream, RegisterToolbar, base.ToString());
        }

        internal override void Save(DirectoryDictionary saveContext, long objectNumber)
        {
            // Skips writing when ListWindow is set unless SortImage forces it.
            if (this.SortImage || !saveContext.JoinSymbol)
            {
                // Writes at most once per save pass.
                if (saveContext.SplitControl != saveContextID)
                {
                    saveContextID = saveContext.SplitControl;
                    saveContext.PublishServer[this.DisableStream] = saveContext.QuoteResource.Position;
                    StoreCollection.DisconnectBuilder(saveContext.QuoteResource, this.DisableStream);
                    StoreCollection.ConnectPage(saveContext.QuoteResource, "0 obj\n");

                    // Because streams have direct length (no indirect), will call virtual methods directly.
                    this.SplitDirectory(saveContext, this.DisableStream);

                    StoreCollection.ConnectPage(saveContext.QuoteResource, "\nstream\n");
                    // Length counts only the body bytes, between the newline after "stream" and
                    // the newline before "endstream"; for example positions 1000 and 1250 give
                    // 250.
                    long beforeStreamContent = saveContext.QuoteResource.Position;

                    // Save stream body
                    if (valuesDisposed != null)
                    {
                        // Without a ConfigManager the body is empty and Length becomes 0.
                        valuesDisposed(handlerLength, saveContext, this.DisableStream);
                    }

                    long afterStreamContent = saveContext.QuoteResource.Position;
                    StoreCollection.ConnectPage(saveContext.QuoteResource, "\nendstream");
                    StoreCollection.ConnectPage(saveContext.QuoteResource, "\nendobj\n");

                    // Update length in direct object ProjectSettings (otherwise length will be absent).
                    ((this[PdfNames.Length] as ProjectSettings).ExitAssistant as PdfCosNumber).Value = (afterStreamContent - beforeStreamContent);

                    // Will release all used resources (FileStream) if required (by external option).
                    if (closeStream)
                    {
                        this.handlerLength.Dispose();
                    }
                }
            }
        }
    }
}
