/*
 * Immutable record of eight bytes fixed at construction, since no member changes them afterwards;
 * eight properties return a stored byte directly and OpenEmulator derives one more from the first
 * three.
 */
using Mivoza.Pdf.NetStandard;


namespace Mivoza.Pdf.NetStandard
{
    internal class NetworkTree
    {
        private byte first;

        private byte second;

        private byte third;

        private byte fourth;

        private byte fifth;

        private byte sixth;

        private byte seventh;

        private byte eighth;

        public NetworkTree(byte first, byte second, byte third, byte fourth, byte fifth, byte sixth, byte seventh, byte eighth)
        {
            this.first = first;
            this.second = second;
            this.third = third;
            this.fourth = fourth;
            this.fifth = fifth;
            this.sixth = sixth;
            this.seventh = seventh;
            this.eighth = eighth;
        }

        public byte DetachBitmap
        {
            get { return first; }
        }

        public byte OpenTreeNode
        {
            get { return second; }
        }

        public byte OpenEmulator
        {
            // The bytes are promoted to int, so the product cannot overflow, and the cast keeps
            // the low eight bits in the default unchecked context: 10 * 30 - 4 = 296 becomes 40,
            // and 1 * 2 - 5 = -3 becomes 253.
            get { return (byte)(first * second - third); }
        }

        public byte ListWindow
        {
            get { return third; }
        }

        public byte DeleteSelection
        {
            get { return fourth; }
        }

        public byte FormatMenuItem
        {
            get { return fifth; }
        }

        public byte SplitStore
        {
            get { return sixth; }
        }

        public byte RebuildContext
        {
            get { return seventh; }
        }

        public byte RemoveActivator
        {
            get { return eighth; }
        }
    }

}
