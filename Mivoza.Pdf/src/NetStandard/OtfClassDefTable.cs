using System;
using System.IO;

namespace Mivoza.Pdf.NetStandard
{
    internal class SymbolHelper : Graphics.Fonts.Otf.OtfTable
    {
        // COLR base glyph record
        UInt16 glyphId;
        // Glyph ID of the base glyph
        UInt16 firstLayerIndex;
        // Index of the first layer record
        UInt16 layerCount;
        // Number of layers of the base glyph

        internal SymbolHelper()
        {
        }

        internal UInt16 FindAssistant

        {
            get { return glyphId; }
        }

        internal UInt16 FreeDatabase

        {
            get { return firstLayerIndex; }
        }

        internal UInt16 QuoteAssistant

        {
            get { return layerCount; }
        }

        internal static SymbolHelper ListWindow(Stream stream, UInt32 length)
        {
            SymbolHelper record = new SymbolHelper();
            if (length > 0)
            {
                record.IsValid = stream.Position + length <= stream.Length;
            }

            record.glyphId = Graphics.Fonts.Otf.OtfTable.DisposeBitmap(stream, ref record.isValid);
            record.firstLayerIndex = Graphics.Fonts.Otf.OtfTable.DisposeBitmap(stream, ref record.isValid);
            record.layerCount = Graphics.Fonts.Otf.OtfTable.DisposeBitmap(stream, ref record.isValid);

            return record;
        }
    }

    internal class MenuItemInvoker : Graphics.Fonts.Otf.OtfTable
    {
        // COLR layer record
        UInt16 glyphId;
        // Glyph ID of the layer glyph
        UInt16 paletteIndex;
        // Index of the layer color in the palette

        internal MenuItemInvoker()
        {
        }

        internal UInt16 FindAssistant

        {
            get { return glyphId; }
        }

        internal UInt16 RebuildToolbox

        {
            get { return paletteIndex; }
        }

        internal static MenuItemInvoker ListWindow(Stream stream, UInt32 length)
        {
            MenuItemInvoker record = new MenuItemInvoker();
            if (length > 0)
            {
                record.IsValid = stream.Position + length <= stream.Length;
            }

            record.glyphId = Graphics.Fonts.Otf.OtfTable.DisposeBitmap(stream, ref record.isValid);
            record.paletteIndex = Graphics.Fonts.Otf.OtfTable.DisposeBitmap(stream, ref record.isValid);

            return record;
        }
    }
}
