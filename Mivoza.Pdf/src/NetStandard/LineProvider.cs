/*
 * Holds a length, a number and a one-character type fixed at construction, plus a settable COS
 * object.
 */
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.NetStandard
{
    internal class LineProvider
    {
        long m_length;
        int m_number;
        char m_type;
        PdfCosObject m_cosObject;

        internal LineProvider(long length, int number, char type)
        {
            this.m_length = length;
            this.m_number = number;
            this.m_type = type;
        }

        /// <summary>
        /// Copies the three fixed values and the COS object reference, so the copy and the source
        /// point at the same COS object, not at two separate ones.
        /// </summary>
        internal LineProvider(LineProvider value)
        {
            this.m_length = value.m_length;
            this.m_number = value.m_number;
            this.m_type = value.m_type;
            this.m_cosObject = value.SourceFile;
        }

        internal long Length
        {
            get
            {
                return m_length;
            }
        }

        internal int Number
        {
            get
            {
                return m_number;
            }
        }

        internal char Type
        {
            get
            {
                return m_type;
            }
        }

        /// <summary>
        /// The only value the primary constructor leaves unset, so it is null until assigned or
        /// copied from another instance.
        /// </summary>
        internal PdfCosObject SourceFile
        {
            get
            {
                return m_cosObject;
            }
            set
            {
                m_cosObject = value;
            }
        }
    }
}
