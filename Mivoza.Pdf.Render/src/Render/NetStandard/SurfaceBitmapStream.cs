#if !NO_RENDERING

using System;
using System.IO;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Objects;
using Mivoza.Pdf.Rendering.RenderingSurfaces;

namespace Mivoza.Pdf.Render.NetStandard
{
    /// <summary>
    /// Bitmap Stream
    /// </summary>
    internal class BlackWhiteBitmapStream : SurfaceBitmapStream
    {
        internal BlackWhiteBitmapStream(PdfBlackWhiteRenderingSurface group)
            : base(group)
        {
            _length = (((group.parentColor + 7) / 8) * group.nodePosition);
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            if (_length == 0 || _position == _length)
            {
                return 0;
            }

            // Read and return the data
            int frame_paths = (int)Math.Min(_length - _position, count);
            Array.Copy(((PdfBlackWhiteRenderingSurface)base.group).Bitmap, (int)_position, buffer, offset, frame_paths);
            _position += frame_paths;
            return frame_paths;
        }
    }

    internal class BlackWhiteStripBitmapStream : SurfaceBitmapStream
    {
        private int input;

        internal BlackWhiteStripBitmapStream(PdfBlackWhiteStripRenderingSurface group)
            : base(group)
        {
            _length = ((group.parentColor + 7) / 8) * group.nodePosition;
        }

        internal int ProcessXmlFile
        {
            get { return input; }
            set { input = value; }
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            if (_length == 0 || _position == _length)
            {
                return 0;
            }

            // Read and return the data
            int s = (int)Math.Min(_length - _position, count);
            byte[][] bitmap = ((PdfBlackWhiteStripRenderingSurface)base.group).Bitmap;
            int index = (int)((int)_position / input),
                rest = (int)((int)_position % input);
            _position += s;
            for (int bytesLeft = s; bytesLeft > 0;)
            {
                int size = Math.Min(bytesLeft, input - rest);
                Array.Copy(bitmap[index], rest, buffer, offset, size);
                bytesLeft -= (input - rest);
                index++;
                rest = 0;
                offset += size;
            }
            return s;
        }
    }

    internal abstract class SurfaceBitmapStream : MenuTree
    {
        internal SurfaceBitmapStream(PdfRenderingSurface group)
            : base(group)
        {

        }

        public override void WriteTo(Stream stream)
        {
            byte[] buffer = new byte[0x10000];
            int size = buffer.Length;
            long oldPos = Position;
            while (size == buffer.Length)
            {
                size = Read(buffer, 0, buffer.Length);
                stream.Write(buffer, 0, size);
            }
            Position = oldPos;
        }
    }

    /// <summary>
    /// Represents PDF stream which produce output for COS objects.
    /// </summary>
    internal abstract class MenuTree : PdfStream
    {
        protected PdfRenderingSurface group;
        protected long _length;
        protected long _position;

        internal MenuTree(PdfRenderingSurface _group)
        {
            group = _group;
            _position = 0;
        }

        internal PdfRenderingSurface UnregisterDeployment
        {
            get { return group; }
        }

        public override long Length
        {
            get
            {
                return _length;
            }
        }

        public override long Position
        {
            get
            {
                return _position;
            }
            set
            {
                // Validations
                if (_length <= 0)
                {
                    return;
                }

                if (value > _length)
                {
                    _position = _length;
                }
                else
                {
                    _position = value;
                }
            }
        }

        public override bool CanRead
        {
            get
            {
                return true;
            }
        }

        public override bool CanWrite
        {
            get
            {
                return false;
            }
        }

        public override bool CanSeek
        {
            get
            {
                return true;
            }
        }

        public override int ReadByte()
        {
            return -1;
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
        }

        public override void WriteByte(byte value)
        {
        }

        public override void SetLength(long value)
        {
        }

        public override void Flush()
        {
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            // Initiate variables
            long l_offset = offset;
            SeekOrigin l_origin = origin;

            switch (l_origin)
            {
                case SeekOrigin.Begin:
                    _position = l_offset;
                    break;
                case SeekOrigin.Current:
                    _position += l_offset;
                    break;
                case SeekOrigin.End:
                    _position = _length + l_offset;
                    break;
            }

            // Validations
            if (_position < 0)
            {
                _position = 0;
            }

            if (_position > _length)
            {
                _position = _length;
            }

            return _position;
        }

        public override int Peek()
        {
            return -1;
        }
    }
}
#endif
