namespace Mivoza.Pdf.Core
{
    using System;
    using System.IO;
    using Mivoza.Pdf.Core.Security;
    using Mivoza.Pdf.Graphics;
    using Mivoza.Pdf.NetStandard;

    /// <summary>
    /// Base of every stream the library keeps PDF data in. Besides the Stream members it can peek
    /// at the next byte, copy its whole content out, clone itself and encrypt its content for one
    /// object, and it writes content-stream operands and operators.
    /// </summary>
    public abstract class PdfStream : Stream
    {
        protected PdfStream()
        {
        }

        public override bool CanRead
        {
            get { return true; }
        }

        public override bool CanSeek
        {
            get { return true; }
        }

        public override bool CanWrite
        {
            get { return true; }
        }

        public override void Flush()
        {
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            switch (origin)
            {
                case SeekOrigin.Begin:
                    this.Position = offset;
                    break;
                case SeekOrigin.Current:
                    this.Position = this.Position + offset;
                    break;
                case SeekOrigin.End:
                    this.Position = this.Length + offset;
                    break;
            }
            return this.Position;
        }

        /// <summary>
        /// Returns the next byte without moving past it, or -1 at the end of the stream.
        /// </summary>
        public virtual int Peek()
        {
            int value = this.ReadByte();
            if (value >= 0)
            {
                this.Position = this.Position - 1;
            }
            return value;
        }

        /// <summary>
        /// Writes the whole content, from the first byte, to the given stream. The position of
        /// this stream is left where it was.
        /// </summary>
        public virtual void WriteTo(Stream stream)
        {
            long position = this.Position;
            this.Position = 0;
            byte[] buffer = new byte[65536];
            int count;
            while ((count = this.Read(buffer, 0, buffer.Length)) > 0)
            {
                stream.Write(buffer, 0, count);
            }
            this.Position = position;
        }

        /// <summary>
        /// Returns an in-memory copy of the content at the same position, so reading the copy
        /// leaves this stream untouched.
        /// </summary>
        public virtual PdfStream Clone()
        {
            PdfBlockStream copy = new PdfBlockStream();
            this.WriteTo(copy);
            copy.Position = this.Position;
            return copy;
        }

        /// <summary>
        /// Returns the whole content as a new array.
        /// </summary>
        public virtual byte[] ToArray()
        {
            MemoryStream memoryStream = new MemoryStream();
            this.WriteTo(memoryStream);
            return memoryStream.ToArray();
        }

        /// <summary>
        /// Feeds the whole content through the handler for this object and generation number into
        /// a new block stream; the handler is started before the first block and finished after
        /// the last one.
        /// </summary>
        public virtual PdfStream Encrypt(PdfSecurityHandler securityHandler, int objectNumber, int generationNumber)
        {
            PdfBlockStream result = new PdfBlockStream();
            long position = this.Position;
            this.Position = 0;
            securityHandler.CloseActivator(objectNumber, generationNumber);
            byte[] buffer = new byte[65536];
            int count;
            while ((count = this.Read(buffer, 0, buffer.Length)) > 0)
            {
                securityHandler.DeployClient(buffer, 0, count, result);
            }
            securityHandler.FormatDrive(result);
            this.Position = position;
            result.Position = 0;
            return result;
        }

        /// <summary>
        /// Writes the text, one byte per character.
        /// </summary>
        internal void UpdateRegistry(string text)
        {
            PdfTokenWriter.ConnectPage(this, text);
        }

        /// <summary>
        /// Writes the numbers as operands, each followed by a space.
        /// </summary>
        internal void BuildBuilder(params double[] values)
        {
            PdfTokenWriter.WriteNumbers(this, values);
        }

        /// <summary>
        /// Writes count colour components from offset and the gray, RGB or CMYK colour operator
        /// that matches their count.
        /// </summary>
        internal void RebuildControl(double[] values, int offset, int count, bool stroking)
        {
            PdfTokenWriter.WriteColor(this, values, offset, count, stroking);
        }

        /// <summary>
        /// Sets up the visual coordinate system of a box: the origin moves to the box's top-left
        /// corner and y grows downwards, turned by the page rotation.
        /// </summary>
        internal void WriteRectangle(double left, double top, double right, double bottom, int rotation)
        {
            PdfOperatorWriter.WritePageRotationTransform(this, left, top, right, bottom, rotation);
        }

        /// <summary>
        /// Concatenates the matrix to the current transformation matrix (cm).
        /// </summary>
        internal void WriteMatrix(double a, double b, double c, double d, double e, double f)
        {
            PdfOperatorWriter.ConcatMatrix(this, a, b, c, d, e, f);
        }

        /// <summary>
        /// Writes the rectangle as a closed path, rotated by the angle about its first corner.
        /// </summary>
        internal void ListResource(double left, double top, double width, double height, double angle)
        {
            PdfOperatorWriter.Rectangle(this, left, top, width, height, angle);
        }

        /// <summary>
        /// Makes the current path the clipping path (non-zero rule) and ends it without painting.
        /// </summary>
        internal void UnregisterPartition()
        {
            PdfOperatorWriter.Clip(this);
        }

        /// <summary>
        /// Begins a new subpath at (x, y).
        /// </summary>
        internal void UnregisterDeployment(double x, double y)
        {
            PdfOperatorWriter.MoveTo(this, x, y);
        }

        /// <summary>
        /// Appends a straight line to (x, y).
        /// </summary>
        internal void ViewAssistant(double x, double y)
        {
            PdfOperatorWriter.LineTo(this, x, y);
        }

        /// <summary>
        /// Closes the current subpath.
        /// </summary>
        internal void ProcessXmlFile()
        {
            PdfOperatorWriter.ClosePath(this);
        }

        /// <summary>
        /// Selects the stroking colour space by its name.
        /// </summary>
        internal void SortPciture(string colorSpaceName)
        {
            PdfOperatorWriter.WriteStrokeColorSpace(this, colorSpaceName);
        }

        /// <summary>
        /// Selects the non-stroking colour space by its name.
        /// </summary>
        internal void CloseActivator(string colorSpaceName)
        {
            PdfOperatorWriter.WriteFillColorSpace(this, colorSpaceName);
        }

        /// <summary>
        /// Writes count components from offset as the stroking colour, with the colour space's
        /// own operator.
        /// </summary>
        internal void DeployClient(PdfColorSpace colorSpace, double[] color, int offset, int count)
        {
            PdfOperatorWriter.WriteStrokeColor(this, colorSpace, color, offset, count);
        }

        /// <summary>
        /// Writes count components from offset as the non-stroking colour.
        /// </summary>
        internal void PrintLine(PdfColorSpace colorSpace, double[] color, int offset, int count)
        {
            PdfOperatorWriter.WriteFillColor(this, colorSpace, color, offset, count);
        }

        /// <summary>
        /// Sets the line width.
        /// </summary>
        internal void DisconnectServer(double lineWidth)
        {
            PdfOperatorWriter.WriteLineWidth(this, lineWidth);
        }

        /// <summary>
        /// Strokes the current path.
        /// </summary>
        internal void FreeConfig()
        {
            PdfOperatorWriter.Stroke(this);
        }

        /// <summary>
        /// Fills the current path with the non-zero winding rule.
        /// </summary>
        internal void GenerateDomain()
        {
            PdfOperatorWriter.Fill(this);
        }
    }
}
