/*
 * Wraps a PDF border-style dictionary and exposes its /S, /D and /W entries as typed properties
 * that read and write that dictionary directly, so any annotation holding the same dictionary sees
 * changes at once. An annotation takes the dictionary through SearchPlugin and registers itself
 * through SearchPartition. Colour is not kept in the dictionary. Until an annotation is attached
 * it lives in a local field. On attachment it is handed to the annotation with SaveComponent, and
 * from then on it is read and written through the annotation, so Color may be set before or after
 * attaching.
 */
using System;

using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Graphics;

namespace Mivoza.Pdf.Annotations
{
    /// <summary>
    /// Represents annotation border.
    /// Border properties are supported by the following annotation types:
    /// Circle, Square, Ink, Link.
    /// </summary>
    public class PdfAnnotationBorder
    {
        /// <summary>
        /// Creates new annotation border.
        /// </summary>
        public PdfAnnotationBorder()
        {
            // A fresh border gets /Type /Border; the internal constructor adds nothing and keeps
            // the dictionary exactly as it was loaded.
            pdfCosAnnotationBorderDictionary = new PdfCosDictionary();
            pdfCosAnnotationBorderDictionary[PdfNames.Type] = PdfNames.Border;
        }

        internal PdfAnnotationBorder(PdfCosDictionary pdfCosBorderDictionary)
        {
            // The dictionary is shared, not copied, so edits through this wrapper change the
            // annotation's existing /BS entry.
            this.pdfCosAnnotationBorderDictionary = pdfCosBorderDictionary;
        }

        internal PdfCosDictionary SearchPlugin 
        { 
            get 
            { 
                return this.pdfCosAnnotationBorderDictionary; 
            }
            set
            {
                this.pdfCosAnnotationBorderDictionary = value;
            }
        }

        internal PdfAnnotation SearchPartition
        {
            get
            {
                return this.annotation;
            }
            set
            {
                // Any colour set before attachment is pushed to the new owner here. Setting null
                // only detaches, and Color then falls back to the local field.
                this.annotation = value;
                if (this.annotation != null)
                {
                    if (this.color != null)
                    {
                        this.annotation.SaveComponent(this.color);
                    }
                }
            }
        }

        private PdfAnnotation annotation;
        private PdfColor color;
        private PdfCosDictionary pdfCosAnnotationBorderDictionary;

        /// <summary>
        /// Gets or sets border style for this annotation.
        /// </summary>
        public PdfAnnotationBorderStyle Style
        {
            get 
            {
                PdfAnnotationBorderStyle borderStyle = PdfAnnotationBorderStyle.Solid;
                // Any value other than the five names falls through and reads as Solid, including
                // the "" passed when /S is absent.
                switch (this.pdfCosAnnotationBorderDictionary.GetKeyValueAsString(PdfNames.S, ""))
                {
                    case "/S":
                        borderStyle = PdfAnnotationBorderStyle.Solid;
                        break;
                    case "/D":
                        borderStyle = PdfAnnotationBorderStyle.Dashed;
                        break;
                    case "/B":
                        borderStyle = PdfAnnotationBorderStyle.Beveled;
                        break;
                    case "/I":
                        borderStyle = PdfAnnotationBorderStyle.Inset;
                        break;
                    case "/U":
                        borderStyle = PdfAnnotationBorderStyle.Underline;
                        break;
                }
                return borderStyle;
            }
            set
            {
                // Starts at "/S", so an enum value outside the five cases is written as Solid.
                string borderStyle = "/S";
                switch (value)
                {
                    case PdfAnnotationBorderStyle.Solid:
                        borderStyle = "/S";
                        break;
                    case PdfAnnotationBorderStyle.Dashed:
                        borderStyle = "/D";
                        break;
                    case PdfAnnotationBorderStyle.Beveled:
                        borderStyle = "/B";
                        break;
                    case PdfAnnotationBorderStyle.Inset:
                        borderStyle = "/I";
                        break;
                    case PdfAnnotationBorderStyle.Underline:
                        borderStyle = "/U";
                        break;
                }
                this.pdfCosAnnotationBorderDictionary[PdfNames.S] = new PdfCosName(borderStyle);
            }
        }

        /// <summary>
        /// Gets or sets pattern of dashes and gaps specifying dash line pattern for the border.
        /// </summary>
        public double[] DashPattern
        {
            get 
            {
                double[] dashPattern = null;
                PdfCosArray dashPatternArray = this.pdfCosAnnotationBorderDictionary[PdfNames.D] as PdfCosArray;
                if (dashPatternArray != null)
                {
                    // The array's numbers are returned as given; a missing /D, or one that is not
                    // an array, gives null.
                    dashPattern = dashPatternArray.ReplaceContext();
                }
                return dashPattern;
            }
            set 
            {
                if (value != null)
                {
                    this.pdfCosAnnotationBorderDictionary[PdfNames.D] = new PdfCosArray(value);
                }
                else
                {
                    // Assigning null removes /D rather than storing an empty array.
                    this.pdfCosAnnotationBorderDictionary.HideServer("/D");
                }
            }
        }

        /// <summary>
        /// Gets or sets border width.
        /// </summary>
        public double Width
        {
            get 
            { 
                // The value is read from /W, with 1.0 passed as the second argument.
                return this.pdfCosAnnotationBorderDictionary.DeployNode("/W", 1.0);
            }
            set 
            {
                // Zero is accepted; the circle appearance then draws no stroke at all.
                if (value < 0)
                {
                    throw new ArgumentOutOfRangeException("BorderWidth cannot be less than 0");
                }
                this.pdfCosAnnotationBorderDictionary[PdfNames.W] = new PdfCosNumber(value);
            }
        }

        /// <summary>
        /// Gets border color.
        /// </summary>
        public PdfColor Color 
        {
            get 
            {
                if (this.annotation == null)
                {
                    return this.color;
                }
                else
                {
                    return this.annotation.FreeResource();
                }
            }
            set
            {
                if (this.annotation != null)
                {
                    this.annotation.SaveComponent(value);
                }
                else
                {
                    this.color = value;
                }
            }
        }
    }
}
