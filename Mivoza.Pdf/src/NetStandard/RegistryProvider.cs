using System;

using System.IO;


namespace Mivoza.Pdf.NetStandard
{
    internal class RegistryProvider : Graphics.Fonts.Otf.OtfTable
    {
        // CBLC Header
        UInt16 majorVersion;
        // Major version of the CBLC table
        UInt16 minorVersion;
        // Minor version of the CBLC table
        VectorCollection[] vectors;

        internal RegistryProvider()
        {
            tag = 1128418371; // CBLC
        }

        internal static RegistryProvider ListWindow(Stream stream, UInt32 length)
        {
            Int64 start = stream.Position;

            RegistryProvider table = new RegistryProvider();
            if (length > 0)
            {
                table.IsValid = start + length <= stream.Length;
            }

            table.majorVersion = Graphics.Fonts.Otf.OtfTable.DisposeBitmap(stream, ref table.isValid);
            table.minorVersion = Graphics.Fonts.Otf.OtfTable.DisposeBitmap(stream, ref table.isValid);
            UInt32 sizeCount = Graphics.Fonts.Otf.OtfTable.SortToolbox(stream, ref table.isValid);

            table.vectors = new VectorCollection[sizeCount];
            for (Int32 i = 0; i < sizeCount; i++)
            {
                table.vectors[i] = VectorCollection.ListWindow(stream, 0, (UInt32)start);
            }

            return table;
        }

        internal void SearchComponent(UInt16 glyphId, out UInt32 imageDataOffset, out UInt16 imageFormat)
        {
            imageDataOffset = 0;
            imageFormat = 0;
            for (Int32 i = 0; i < vectors.Length; i++)
            {
                if (vectors[i].ReduceBitmap <= glyphId)
                {
                    if (glyphId <= vectors[i].DetachServer)
                    {
                        foreach (BookmarkInfo subtableRecord in vectors[i].CopyAssistant)
                        {
                            if (subtableRecord.EditSolution <= glyphId)
                            {
                                if (glyphId <= subtableRecord.AllocateQueue)
                                {
                                    imageDataOffset = subtableRecord.CloneDockingPane.NavigateSolution.GenerateDrive + subtableRecord.CloneDockingPane.UnregisterTemplate(glyphId, subtableRecord.EditSolution);
                                    imageFormat = subtableRecord.CloneDockingPane.NavigateSolution.DeployGroup;
                                    return;
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
