using System;
using System.Collections.Generic;

namespace Mivoza.Pdf.NetStandard
{
    /// <summary>
    /// Base for DER elements. Once encoded is true, contents holds the whole encoded element. As a
    /// comparer it orders elements by numeric tag value only, so equal tags compare as 0.
    /// </summary>
    internal abstract class DerObject : System.Collections.Generic.IComparer<DerObject>
    {
        protected bool encoded;
        protected DerTag tag;
        protected byte[] contents;

        internal DerObject()
        {
        }

        internal virtual void WriteTo(System.IO.Stream stream)
        {
            if (!this.encoded)
            {
                this.Encode();
            }
            stream.Write(this.contents, 0, this.contents.Length);
        }

        /// <summary>
        /// The base returns 0. Subclasses that know their encoded size override this.
        /// </summary>
        internal virtual int GetEncodedLength()
        {
            return 0;
        }

        /// <summary>
        /// Encodes at most once. Later calls return the same cached array, so changing it alters
        /// every later GetEncoded result.
        /// </summary>
        internal byte[] GetEncoded()
        {
            if (!this.encoded)
            {
                this.Encode();
                this.encoded = true;
            }
            return this.contents;
        }

        protected virtual void Encode() { }

        /// <summary>
        /// DER length octets: short form for 0..127, otherwise 0x81, 0x82 or 0x83 followed by that
        /// many big-endian length bytes. For example, 300 gives 82 01 2C. Lengths above 0xFFFFFF
        /// throw.
        /// </summary>
        protected byte[] EncodeLength(int length)
        {
            byte[] ret = null;
            if (length <= 0x7f)
            {
                ret = new byte[1];
                ret[0] = (byte)length;
            }
            else if (length <= 0xff)
            {
                ret = new byte[2];
                ret[0] = 0x81;
                ret[1] = (byte)length;
            }
            else if (length <= 0xffff)
            {
                ret = new byte[3];
                ret[0] = 0x82;
                ret[1] = (byte)(length / 0x100);
                ret[2] = (byte)(length % 0x100);
            }
            else if (length <= 0xffffff)
            {
                ret = new byte[4];
                ret[0] = 0x83;
                ret[1] = (byte)(length / 0x10000);
                ret[2] = (byte)((length - ret[1] * 0x10000) / 0x100);
                ret[3] = (byte)(length % 0x100);
            }
            else
            {
                throw new System.ArgumentOutOfRangeException("Data too large.");
            }

            return ret;
        }

        public int Compare(DerObject x, DerObject y)
        {
            if ((int)x.tag > (int)y.tag)
            {
                return 1;
            }
            else if ((int)x.tag < (int)y.tag)
            {
                return -1;
            }
            else
            {
                return 0;
            }
        }
    }
}
