using System;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.LogicalStructure;
using Mivoza.Pdf.NetStandard;

namespace Mivoza.Pdf.LogicalStructure
{
    /// <summary>
    /// Represents artifact attribite.
    /// </summary>
    public class PdfStandardArtifactAttribute : PdfStructureElementAttribute
    {
        /// <summary>
        /// Initializes a new instance of the PdfStandardArtifactAttribute class.
        /// </summary>
        public PdfStandardArtifactAttribute()
        {
            // The value of the O entry in the attribute dictionary shall be Artifact.
            CosDictionary[PdfNames.O] = PdfNames.Artifact;
        }

        /// <summary>
        /// Gets or sets type of artifact that defines in this attribute.
        /// </summary>
        public PdfStandardArtifactType Type
        {
            get
            {
                // A missing or unrecognised Type reads as Layout.
                return PdfSyntaxHelper.ParseEnum(CosDictionary.GetKeyValueAsString(PdfNames.Type, string.Empty), PdfStandardArtifactType.Layout);
            }

            set
            {
                // The enum member name is written as the PDF name, so member names must match the
                // PDF names exactly.
                CosDictionary[PdfNames.Type] = new PdfCosName("/" + value.ToString());
            }
        }

        /// <summary>
        /// Gets or sets subtype of artifact that defines in this attribute.
        /// </summary>
        public PdfStandardArtifactSubtype Subtype
        {
            get
            {
                // A missing or unrecognised Subtype reads as Unknown.
                return PdfSyntaxHelper.ParseEnum(CosDictionary.GetKeyValueAsString(PdfNames.Subtype, string.Empty), PdfStandardArtifactSubtype.Unknown);
            }

            set
            {
                CosDictionary[PdfNames.Subtype] = new PdfCosName("/" + value.ToString());
            }
        }

        /// <summary>
        /// Gets or sets array that represents a bounded box of artifact that defines in this attribute.
        /// </summary>
        public PdfStandardRectangle BoundingBox
        {
            get
            {
                PdfStandardRectangle boundingBox = null;
                var bBoxArray = CosDictionary[PdfNames.BBox] as PdfCosArray;

                if (bBoxArray != null)
                {
                    // Only a four-number array forms a rectangle; any other length reads as null.
                    if (bBoxArray.Length == 4)
                    {
                        boundingBox = new PdfStandardRectangle(bBoxArray.ReplaceContext());
                    }
                }

                return boundingBox;
            }

            set
            {
                // Assigning null clears BBox.
                CosDictionary[PdfNames.BBox] = (value != null) ? value.Array : null;
            }
        }
    }
}
