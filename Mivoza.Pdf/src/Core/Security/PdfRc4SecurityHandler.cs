/*
 * Encrypts and decrypts PDF data with RC4 using a key for each object, and builds the matching
 * encryption dictionary. Every operation first gets a key from the object and generation numbers
 * through GetObjectEncryptionKey and passes it to SetupRC4. It then runs the RC4 output loop over
 * the stateRC4 table, so decrypting is the same XOR as encrypting. Whole buffers and streams are
 * handled in one call. For chunked input, CloseActivator is called once and then DeployClient for
 * each chunk of the same object, with the RC4 indices kept in fields between calls. ViewSymbol
 * picks the version and revision numbers from KeySize and EncryptMetadata.
 */
using System;

using Mivoza.Pdf.NetStandard;

namespace Mivoza.Pdf.Core.Security
{
    public class PdfRc4SecurityHandler : PdfStandardSecurityHandler
    {
        /// <summary>
        /// RC4 position indices carried from one DeployClient call to the next; CloseActivator
        /// resets both to 0 for each new object.
        /// </summary>
        private int rc4IndexI;
        private int rc4IndexJ;

        public PdfRc4SecurityHandler()
        {
            // Sets the base property directly, so the checks in the override below are not run for
            // this default.
            base.KeySize = 128;
        }

        public override int KeySize
        {
            get { return base.KeySize; }
            set
            {
                // Accepts multiples of 8 bits from 40 to 128; for example 44 fails because 44 % 8
                // is 4, and 136 fails the upper bound.
                if (value < 40 || value > 128 || value % 8 != 0)
                {
                    throw new ArgumentOutOfRangeException("KeySize", "Valid values for KeySize property are 40, 48, 56, 64, 72, 80, 88, 96, 104, 112, 120 and 128.");
                }

                // Only 40 is refused here, and the check reads EncryptMetadata as it stands now,
                // so it only sees a value set before KeySize is assigned.
                if (EncryptMetadata == false && value == 40)
                {
                    throw new ArgumentOutOfRangeException("KeySize", "When EncryptMetadata is false the only valid value for KeySize property is 128.");
                }

                base.KeySize = value;
            }
        }

        /// <summary>
        /// Runs the RC4 output loop byte by byte until the input ends. The indices are locals
        /// starting at 0, so each call starts at the beginning of the keystream from the last
        /// SetupRC4, while stateRC4 itself is left advanced.
        /// </summary>
        private void ProcessRC4(System.IO.Stream input, System.IO.Stream output)
        {
            int i = 0, j = 0, c;

            while ((c = input.ReadByte()) != -1)
            {
                // Masking with 0xff keeps both indices in 0..255, so i at 255 wraps to 0.
                i = (i + 1) & 0xff;
                j = (stateRC4[i] + j) & 0xff;

                byte t = stateRC4[i];
                stateRC4[i] = stateRC4[j];
                stateRC4[j] = t;
                // The entry at the sum of the two swapped entries, mod 256, is the next keystream
                // byte, XORed into the input byte.
                c = (c ^ stateRC4[(stateRC4[i] + stateRC4[j]) & 0xff]);
                output.WriteByte((byte)c);
            }
        }

        /// <summary>
        /// Collects the whole result in a new PdfBlockStream, so the input is read to its end
        /// before this returns.
        /// </summary>
        private PdfStream ProcessRC4(System.IO.Stream input)
        {
            PdfBlockStream stream = new PdfBlockStream();
            ProcessRC4(input, stream);
            return stream;
        }

        /// <summary>
        /// Runs the keystream from the object's key over the whole buffer into a new array of the
        /// same length.
        /// </summary>
        internal override byte[] UnregisterToolbar(byte[] data, int objectNumber, int generationNumber)
        {
            byte[] key = GetObjectEncryptionKey(objectNumber, generationNumber, null);
            SetupRC4(key, 0, key.Length);
            byte[] encryptedData = new byte[data.Length];
            EncryptRC4(data, 0, data.Length, encryptedData);
            return encryptedData;
        }

        /// <summary>
        /// Same steps as UnregisterToolbar, since RC4 decryption applies the same keystream XOR as
        /// encryption.
        /// </summary>
        internal override byte[] SortPciture(byte[] data, int objectNumber, int generationNumber)
        {
            byte[] key = GetObjectEncryptionKey(objectNumber, generationNumber, null);
            SetupRC4(key, 0, key.Length);
            byte[] decryptedData = new byte[data.Length];
            EncryptRC4(data, 0, data.Length, decryptedData);
            return decryptedData;
        }

        /// <summary>
        /// Call this before DeployClient for each object: it installs the object's key and restarts
        /// the keystream at index 0.
        /// </summary>
        internal override void CloseActivator(int objectNumber, int generationNumber)
        {
            byte[] key = GetObjectEncryptionKey(objectNumber, generationNumber, null);
            SetupRC4(key, 0, key.Length);
            rc4IndexI = 0;
            rc4IndexJ = 0;
        }

        /// <summary>
        /// Continues the keystream from the indices left by the previous call, so chunks passed in
        /// order give the same bytes as one pass over all the data. The count bytes from offset are
        /// buffered and written in one call.
        /// </summary>
        internal override void DeployClient(byte[] data, int offset, int count, System.IO.Stream output)
        {
            byte[] bytes = new byte[count];

            for (int i = 0; i < count; i++)
            {
                rc4IndexI = (rc4IndexI + 1) & 0xff;
                rc4IndexJ = (stateRC4[rc4IndexI] + rc4IndexJ) & 0xff;

                byte t = stateRC4[rc4IndexI];
                stateRC4[rc4IndexI] = stateRC4[rc4IndexJ];
                stateRC4[rc4IndexJ] = t;

                bytes[i] = (byte)(data[offset + i] ^ stateRC4[(stateRC4[rc4IndexI] + stateRC4[rc4IndexJ]) & 0xff]);
            }

            output.Write(bytes, 0, count);
        }

        internal override void FormatDrive(System.IO.Stream output)
        {
        }

        /// <summary>
        /// Writes the result straight to the given output instead of to a new stream.
        /// </summary>
        internal override void PrintLine(System.IO.Stream input, System.IO.Stream output, int objectNumber, int generationNumber)
        {
            byte[] key = GetObjectEncryptionKey(objectNumber, generationNumber, null);
            SetupRC4(key, 0, key.Length);
            ProcessRC4(input, output);
        }

        internal override System.IO.Stream UnregisterToolbar(System.IO.Stream input, int objectNumber, int generationNumber)
        {
            byte[] key = GetObjectEncryptionKey(objectNumber, generationNumber, null);
            SetupRC4(key, 0, key.Length);
            return ProcessRC4(input);
        }

        internal override System.IO.Stream SortPciture(System.IO.Stream input, int objectNumber, int generationNumber)
        {
            byte[] key = GetObjectEncryptionKey(objectNumber, generationNumber, null);
            SetupRC4(key, 0, key.Length);
            return ProcessRC4(input);
        }

        internal override Mivoza.Pdf.Core.Cos.PdfCosDictionaryContainer ViewSymbol()
        {
            int keySize = KeySize;
            int version;
            int revision;

            // EncryptMetadata false gives version 4 and revision 4, a 40-bit key gives 1 and 2,
            // and any other size, such as 128, gives 2 and 3.
            if (EncryptMetadata == false)
            {
                // Revision 4 encryption is required in case EncryptMetadata is false.
                version = 4;
                revision = 4;
            }
            else if (KeySize == 40)
            {
                version = 1;
                revision = 2;
            }
            else
            {
                version = 2;
                revision = 3;
            }

            // The owner key, user key, permissions, version and revision are then added to the
            // base dictionary or overwrite entries it already has.
            Mivoza.Pdf.Core.Cos.PdfCosDictionaryContainer encryptDictionary = base.ViewSymbol();
            encryptDictionary["/O"] = new Mivoza.Pdf.Core.Cos.PdfCosString(ownerKey); // Owner key.
            encryptDictionary["/U"] = new Mivoza.Pdf.Core.Cos.PdfCosString(userKey); // User key.
            // The permission flags are written as a signed int.
            encryptDictionary["/P"] = new Mivoza.Pdf.Core.Cos.PdfCosNumber((int)AttachTreeNode);
            encryptDictionary["/V"] = new Mivoza.Pdf.Core.Cos.PdfCosNumber(version);
            encryptDictionary["/R"] = new Mivoza.Pdf.Core.Cos.PdfCosNumber(revision);

            // Revision 4 describes its encryption through a named crypt filter, /StdCF, used for
            // both streams and strings, with /V2 naming RC4 as its method.
            if (version == 4 && revision == 4)
            {
                encryptDictionary["/StmF"] = new Mivoza.Pdf.Core.Cos.PdfCosName("/StdCF");
                encryptDictionary["/StrF"] = new Mivoza.Pdf.Core.Cos.PdfCosName("/StdCF");

                Mivoza.Pdf.Core.Cos.PdfCosDictionary cryptFilter = new Mivoza.Pdf.Core.Cos.PdfCosDictionary();
                cryptFilter["/CFM"] = new Mivoza.Pdf.Core.Cos.PdfCosName("/V2");
                cryptFilter["/AuthEvent"] = new Mivoza.Pdf.Core.Cos.PdfCosName("/DocOpen");
                // The filter length is the handler's own KeySize value.
                cryptFilter["/Length"] = new Mivoza.Pdf.Core.Cos.PdfCosNumber(keySize);

                Mivoza.Pdf.Core.Cos.PdfCosDictionary cryptFilters = new Mivoza.Pdf.Core.Cos.PdfCosDictionary();
                cryptFilters["/StdCF"] = cryptFilter;
                encryptDictionary["/CF"] = cryptFilters;

                if (EncryptMetadata == false)
                {
                    encryptDictionary["/EncryptMetadata"] = new Mivoza.Pdf.Core.Cos.PdfCosBoolean(false);
                }
            }

            return encryptDictionary;
        }
    }
}
