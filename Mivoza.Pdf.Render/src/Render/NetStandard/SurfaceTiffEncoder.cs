#if !NO_RENDERING

using System;
using System.IO;
using Mivoza.Pdf.Core;

namespace Mivoza.Pdf.Render.NetStandard
{
    internal class SurfaceTiffEncoder : Imaging.Tiff.TiffEncoder
    {
        Rendering.RenderingSurfaces.PdfRenderingSurface group;

        internal SurfaceTiffEncoder(Rendering.RenderingSurfaces.PdfRenderingSurface _group)
            : base(_group.parentColor, _group.nodePosition, (PdfStream)null)
        {
            group = _group;
        }

        protected override int GetRowsPerStrip()
        {
            return group.FormatDrive();
        }

        protected override int GetStripByteCounts()
        {
            return group.SelectAssembly();
        }

        protected void ShowServer(Stream _stream, int[] offsets, int[] sizes)
        {
            group.SplitSelection(_stream, offsets, sizes);
        }

        protected void CopyCondition(Stream _stream, Imaging.Tiff.TiffCompression compression, int[] offsets, int[] sizes)
        {
            group.UnregisterPartition(_stream, compression, offsets, sizes);
        }

        protected override void WriteImageDataAndOffsets(BinaryWriter tw, Imaging.Tiff.TiffCompression tiffCompression,
                                                         int stripOffsets, int offsetToStripByteCount, int offsetToNextIFD, int stripCount)
        {
            // Handles writting one bmp.
            long oldPos;
            byte[] Node = new byte[stripCount * 8];
            int[] outputPortfolio = new int[stripCount], boundsRecords = new int[stripCount];
            oldPos = tw.BaseStream.Position;
            if (tiffCompression != Imaging.Tiff.TiffCompression.Uncompressed)
            {
                CopyCondition(tw.BaseStream, tiffCompression, outputPortfolio, boundsRecords);
            }
            else
            {
                ShowServer(tw.BaseStream, outputPortfolio, boundsRecords);
            }
            long diff = tw.BaseStream.Position - oldPos;

            oldPos = tw.BaseStream.Position;
            if (stripCount > 1)
            {
                long newPos = tw.Seek(stripOffsets, SeekOrigin.Begin);
                System.Buffer.BlockCopy(outputPortfolio, 0, Node, 0, stripCount * 4);
                System.Buffer.BlockCopy(boundsRecords, 0, Node, stripCount * 4, stripCount * 4);
                tw.Write(Node);
            }
            else if (group is Rendering.RenderingSurfaces.PdfBlackWhiteRenderingSurface ||
                       tiffCompression != Imaging.Tiff.TiffCompression.Uncompressed)
            {
                tw.Seek(offsetToStripByteCount, SeekOrigin.Begin);
                WriteIFDEntry(tw, 279, 4, (int)diff);
            }
            if (offsetToNextIFD > 0)
            {
                long newPos = tw.Seek(offsetToNextIFD, SeekOrigin.Begin);
                tw.Write((int)oldPos);
            }
            long newPos2 = tw.BaseStream.Seek((int)oldPos, SeekOrigin.Begin);
        }
    }
}
#endif
