/*
 * Wraps a stream with a 64 KiB read buffer while reporting the wrapped stream's own length and
 * absolute positions. The buffer holds bytes from a known base position, and Position is that base
 * plus an index into the buffer. Moves within the filled part only change the index. Other moves,
 * and reads that drain the buffer, seek the wrapped stream and refill. Line reading and Peek use
 * the same buffer, and writes go straight to the wrapped stream.
 */
namespace Mivoza.Pdf.NetStandard
{
    internal class TreeNodeManager : Mivoza.Pdf.Core.PdfStream
    {
        /// <summary>
        /// previousUri is the wrapped stream and optionsLength the buffer. outputDisposed counts
        /// the valid bytes in it, syncObjectToken is the index of the next byte, and childId is the
        /// absolute position of the buffer's first byte.
        /// </summary>
        private System.IO.Stream previousUri;

        private byte[] optionsLength;

        private int outputDisposed;

        private int syncObjectToken;

        private long childId;


        internal TreeNodeManager(System.IO.Stream categoryInstance)
        {
            this.previousUri = categoryInstance;

            syncObjectToken = 0;

            childId = categoryInstance.Position;

            optionsLength = new byte[65536];

            // Filling at once leaves the wrapped stream at childId + outputDisposed, which is
            // where Read expects it when it needs more than the buffer holds.
            this.outputDisposed = categoryInstance.Read(optionsLength, 0, optionsLength.Length);
        }


        public override long Length
        {
            get { return previousUri.Length; }
        }


        public override long Position
        {
            get
            {
                return childId + syncObjectToken;
            }
            set
            {
                if (value != this.Position)
                {
                    // Moving back to the buffer start only resets the index.
                    if (value == childId)
                    {
                        syncObjectToken = 0; // reset internal buffer index
                    }
                    else
                    {
                        // Any move before the buffer start seeks and refills, even when the new
                        // range would overlap the old one.
                        if (value < childId)
                        {
                            previousUri.Position = value;
                            childId = previousUri.Position;

                            syncObjectToken = 0;   // reset internal buffer index
                            outputDisposed = previousUri.Read(optionsLength, 0, optionsLength.Length); // refill buffer
                        }
                        else
                        {
                            // A target inside the filled part only moves the index; e.g. with the
                            // buffer starting at 1000 and holding 500 bytes, target 1200 gives
                            // index 200 with no I/O.
                            if (value - childId < outputDisposed)
                            {
                                syncObjectToken = (int)(value - childId);
                            }
                            else
                            {
                                previousUri.Position = value;
                                childId = previousUri.Position;

                                syncObjectToken = 0;   // reset internal buffer index
                                outputDisposed = previousUri.Read(optionsLength, 0, optionsLength.Length); // refill buffer
                            }
                        }
                    }
                }
            }
        }


        public override bool CanRead
        {
            get { return previousUri.CanRead; }
        }


        public override bool CanWrite
        {
            get { return previousUri.CanWrite; }
        }


        public override bool CanSeek
        {
            get { return previousUri.CanSeek; }
        }


        public override int Read(byte[] buffer, int offset, int count)
        {
            // The buffer supplies what it can first, up to the request.
            int iRead = (count < (outputDisposed - syncObjectToken)) ? count : (outputDisposed - syncObjectToken);

            System.Array.Copy(optionsLength, syncObjectToken, buffer, offset, iRead);

            syncObjectToken = syncObjectToken + iRead;

            count = count - iRead;
            offset = offset + iRead;

            bool bRefillBuffer = false;

            if (count > 0)
            {
                // The rest is read straight from the wrapped stream, which sits at the end of the
                // buffered bytes. This is one Read call, so fewer bytes than asked may come back;
                // iRead totals both parts.
                iRead = iRead + previousUri.Read(buffer, offset, count);
                bRefillBuffer = true;
            }
            else
            {
                // When the buffer was exactly drained, the wrapped stream is moved to the buffer
                // end so the refill below continues from there.
                if (this.syncObjectToken == this.outputDisposed)
                {
                    previousUri.Position = childId + outputDisposed;
                    bRefillBuffer = true;
                }
            }

            if (bRefillBuffer)
            {
                // The new buffer starts wherever the wrapped stream now is, which is just after
                // the last byte returned.
                childId = previousUri.Position;
                syncObjectToken = 0;   // reset internal buffer index
                outputDisposed = previousUri.Read(optionsLength, 0, optionsLength.Length); // refill buffer
            }

            return iRead;
        }


        public override int ReadByte()
        {
            // reinit buffer if needed.
            if (syncObjectToken == outputDisposed)
            {
                // The next buffer starts right after the old one. A refill of zero bytes at end of
                // stream makes the check below return -1.
                childId = childId + outputDisposed;

                previousUri.Position = childId;

                syncObjectToken = 0;   // reset internal buffer index
                outputDisposed = this.previousUri.Read(optionsLength, 0, optionsLength.Length); // refill buffer
            }

            if (syncObjectToken < outputDisposed)
            {
                return optionsLength[syncObjectToken++];
            }

            return -1;
        }


        public override void Write(byte[] buffer, int offset, int count)
        {
            // Writes go to the wrapped stream's own position and update neither the buffer, the
            // index nor childId.
            previousUri.Write(buffer, offset, count);
        }


        public override void WriteByte(byte value)
        {
            previousUri.WriteByte(value);
        }


        public override void SetLength(long value)
        {
            previousUri.SetLength(value);
        }


        public override void Flush()
        {
            previousUri.Flush();
        }


        public override long Seek(long offset, System.IO.SeekOrigin origin)
        {
            switch (origin)
            {
                case System.IO.SeekOrigin.Begin:
                    Position = offset;
                    break;
                case System.IO.SeekOrigin.Current:
                    Position = Position + offset;
                    break;
                case System.IO.SeekOrigin.End:
                    // The offset is added, so a negative offset from End moves back from the end.
                    Position = previousUri.Length + offset;
                    break;
            }
            return this.Position;
        }


        /// <summary>
        /// Reads one line into the array, ending on LF, CR LF or a lone CR. The terminator is
        /// stored and included in the count; a CR not followed by LF is not consumed further. End
        /// of stream ends the line and stores nothing.
        /// </summary>
        internal int HideDialog(byte[] categoryInstance)
        {
            int iIndex = 0, iChar = 0;

            // A full array also ends the line, and the rest of a longer line is read by the next
            // call.
            while ((iIndex < categoryInstance.Length) && (iChar != -1))
            {
                iChar = this.ReadByte();
                if (iChar == -1)
                    break;
                categoryInstance[iIndex] = (byte)iChar;
                iIndex++;

                if (iChar == 0x0D)
                {
                    // After a CR, the next byte is peeked and stored only if it is LF and there is
                    // room. Otherwise iChar is set to LF so the line ends after the CR alone. E.g.
                    // "ab CR LF cd" gives the four bytes a, b, CR, LF.
                    iChar = this.Peek();

                    if (iChar == 0x0A && iIndex < categoryInstance.Length)
                    {
                        iChar = ReadByte();
                        categoryInstance[iIndex] = (byte)iChar;
                        iIndex++;
                    }
                    else
                    {
                        iChar = 0x0A;
                    }
                }

                if (iChar == 0x0A)
                {
                    break;
                }
            }

            return iIndex;
        }


        /// <summary>
        /// Returns the next byte without moving Position, or -1 at end. The byte comes from the
        /// buffer while bytes remain. Otherwise one byte is read from the wrapped stream and its
        /// position is restored, so the next refill still starts at the right place.
        /// </summary>
        public override int Peek()
        {
            int iPeek = -1;

            if (syncObjectToken < this.outputDisposed)
            {
                iPeek = this.optionsLength[syncObjectToken];
            }
            else
            {
                long iPosition = previousUri.Position;
                iPeek = previousUri.ReadByte();

                if (iPeek != -1)
                {
                    previousUri.Position = iPosition;
                }
            }

            return iPeek;
        }
    }
}
