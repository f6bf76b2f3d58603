using System;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.NetStandard;
using Cos = Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.Annotations
{
    /// <summary>
    /// Base type for markup annotations.
    /// </summary>
    public class PdfMarkupAnnotation : PdfAnnotation
    {
        /// <summary>
        /// New markup annotations are stamped with the local creation time and default their
        /// subject to the runtime class name, so a subclass reports its own name.
        /// </summary>
        protected PdfMarkupAnnotation()
        {
            DisposeToolbar[PdfNames.CreationDate] = new Cos.PdfCosString(PdfValueConverter.FormatPdfDate(DateTime.Now));
            Subject = this.GetType().Name;
        }


        PdfAnnotation m_pdfAnnotation;

        internal PdfMarkupAnnotation(Cos.PdfCosDictionary baseannotation) :
            base(baseannotation)
        {

        }

        /// <summary>
        /// Gets or sets an constant opacity value to be used in painting operations on the annotation.
        /// </summary>
        public virtual double Opacity
        {
            get
            {
                // Stored values outside 0 to 1 are clamped on read, and a missing CA means fully
                // opaque.
                double value = DisposeToolbar.DeployNode("/CA", 1.0);

                if (value > 1.0)
                {
                    value = 1.0;
                }
                if (value < 0.0)
                {
                    value = 0.0;
                }

                return value;
            }
            set
            {
                // The comparison uses the clamped current value, so setting an equivalent value
                // skips the write and the appearance rebuild.
                if (Opacity != value)
                {
                    if (value > 1.0)
                    {
                        value = 1.0;
                    }
                    if (value < 0.0)
                    {
                        value = 0.0;
                    }

                    DisposeToolbar[PdfNames.CA] = new Cos.PdfCosNumber(value);
                    DeployNode();
                }
            }
        }

        /// <summary>
        /// Gets or sets name of the annotation author.
        /// </summary>
        public string Author
        {
            get
            {
                return DisposeToolbar.SelectSolution("/T", "");
            }
            set
            {
                if (value != Author)
                    DisposeToolbar[PdfNames.T] = new Cos.PdfCosString(value);
            }
        }

        /// <summary>
        /// Gets or sets a string of name of the subject of the annotation.
        /// </summary>
        public string Subject
        {
            get
            {
                return DisposeToolbar.SelectSolution("/Subj", "");
            }
            set
            {
                if (value != Subject)
                    DisposeToolbar[PdfNames.Subj] = new Cos.PdfCosString(value);
            }
        }

        /// <summary>
        /// Gets or sets annotation that this annotation is a reply to.
        /// </summary>
        public PdfAnnotation InReplyTo
        {
            get
            {
                // A loaded reply builds its parent from the stored IRT entry on first read.
                if (m_pdfAnnotation == null && DisposeToolbar[PdfNames.IRT] is Cos.PdfCosDictionary parent)
                {
                    m_pdfAnnotation = ConnectComponent(parent);
                }
                return m_pdfAnnotation;
            }
            set
            {
                // Reference comparison avoids any overridden equality operator on annotations.
                if ((object)value != (object)this.InReplyTo)
                {
                    m_pdfAnnotation = value;

                    if (m_pdfAnnotation == null)
                    {
                        // Clearing the parent removes both IRT and the reply type.
                        DisposeToolbar[PdfNames.IRT] = null;
                        DisposeToolbar[PdfNames.RT] = null;
                        return;
                    }

                    DisposeToolbar[PdfNames.IRT] = m_pdfAnnotation.DisposeToolbar;

                    // Replies are hidden, and an existing reply type is preserved, defaulting to
                    // R.
                    this.Hidden = true;

                    if (DisposeToolbar[PdfNames.RT] == null)
                    {
                        this.DisposeToolbar[PdfNames.RT] = PdfNames.R;
                    }

                    // A reply without its own rectangle shares the parent's rectangle object.
                    if (DisposeToolbar[PdfNames.Rect] == null)
                    {
                        DisposeToolbar[PdfNames.Rect] = m_pdfAnnotation.DisposeToolbar[PdfNames.Rect];
                    }
                }
            }
        }
    }
}
