using System;
using System.IO;
using System.Security.Cryptography;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Core.Exceptions;
using Mivoza.Pdf.NetStandard;

namespace Mivoza.Pdf.Core.Security
{
    /// <summary>
    /// The standard security handler with AES encryption: AESV2 (128-bit keys derived per
    /// object, revision 4) or AESV3 (one 256-bit file key, revision 6, or revision 5 when read).
    /// Strings and streams are encrypted in CBC mode with a random 16-byte IV in front and
    /// PKCS #5 padding.
    /// </summary>
    public class PdfAesSecurityHandler : PdfStandardSecurityHandler
    {
        /// <summary>
        /// Added to the per-object key input for 128-bit keys only; GetKey never uses it with
        /// 256-bit keys.
        /// </summary>
        private static readonly byte[] AesSalt = new byte[] { 0x73, 0x41, 0x6C, 0x54 };

        private bool useEnhancedPasswordValidation;
        private byte[] fileKey;
        private byte[] userValue;
        private byte[] ownerValue;
        private byte[] userEncryptedKey;
        private byte[] ownerEncryptedKey;
        private byte[] permsValue;

        private ICryptoTransform streamTransform;
        private byte[] streamBuffer;
        private int streamBuffered;
        private byte[] pendingIv;

        public PdfAesSecurityHandler()
        {
            base.KeySize = 128;
        }

        /// <summary>
        /// 128 (AESV2) or 256 (AESV3). An encryption dictionary without /Length gives 128.
        /// </summary>
        public override int KeySize
        {
            get { return base.KeySize; }
            set
            {
                if (value <= 0)
                {
                    value = 128;
                }
                if (value != 128 && value != 256)
                {
                    throw new ArgumentOutOfRangeException("KeySize", "Valid values for KeySize property are 128 and 256.");
                }
                base.KeySize = value;
            }
        }

        /// <summary>
        /// Revision 6 (PDF 2.0) password hashing for 256-bit keys; revision 5 hashes with SHA-256
        /// alone.
        /// </summary>
        internal bool UseEnhancedPasswordValidation
        {
            get { return useEnhancedPasswordValidation; }
            set { useEnhancedPasswordValidation = value; }
        }

        /// <summary>
        /// Recovers the 256-bit file key of a document being read from /UE (user password) or
        /// /OE (owner password), once the password has been checked against /U or /O.
        /// </summary>
        internal void DisconnectOptions(bool isUserPassword, byte[] userValue, byte[] userEncryptedKey, byte[] ownerValue, byte[] ownerEncryptedKey, byte[] permsValue)
        {
            // Stored before the key is recovered, so that UnregisterPartition finds fileKey and
            // userValue set and keeps them, and ViewSymbol writes the same values back.
            this.userValue = userValue;
            this.ownerValue = ownerValue;
            this.userEncryptedKey = userEncryptedKey;
            this.ownerEncryptedKey = ownerEncryptedKey;
            this.permsValue = permsValue;

            byte[] intermediateKey;
            byte[] encryptedKey;
            if (isUserPassword)
            {
                // Bytes 40..47 of /U or /O are the key salt. Both branches read /U up to byte 47,
                // so userValue must hold at least 48 bytes.
                intermediateKey = HashPassword(UserPassword, Slice(userValue, 40, 8), null);
                encryptedKey = userEncryptedKey;
            }
            else
            {
                intermediateKey = HashPassword(OwnerPassword, Slice(ownerValue, 40, 8), Slice(userValue, 0, 48));
                encryptedKey = ownerEncryptedKey;
            }

            if (encryptedKey == null || encryptedKey.Length < 32)
            {
                throw new PdfEncryptionException("/UE or /OE key is missing.");
            }

            // The 32 bytes of /UE or /OE are two AES blocks. They are decrypted with a zero IV and
            // no padding under the 32-byte intermediate hash, which gives the 32-byte file key.
            fileKey = AesCbcNoPadding(false, intermediateKey, new byte[16], Slice(encryptedKey, 0, 32));
        }

        internal override void UnregisterPartition(byte[] existingOwnerKey)
        {
            if (KeySize != 256)
            {
                base.UnregisterPartition(existingOwnerKey);
                return;
            }

            // A document that was opened keeps its key and values; a new one gets them now.
            if (fileKey != null && userValue != null)
            {
                return;
            }

            // Each 16-byte salt is split in two: bytes 0..7 check the password through /U or /O,
            // and bytes 8..15 derive the key that wraps the file key in /UE or /OE.
            fileKey = RandomNumberGenerator.GetBytes(32);
            byte[] userSalts = RandomNumberGenerator.GetBytes(16);
            byte[] ownerSalts = RandomNumberGenerator.GetBytes(16);

            // /U is a 32-byte hash plus 16 salt bytes, 48 in all. It must exist before /O, because
            // the owner hashes take all 48 bytes.
            userValue = Concat(HashPassword(UserPassword, Slice(userSalts, 0, 8), null), userSalts);
            userEncryptedKey = AesCbcNoPadding(true, HashPassword(UserPassword, Slice(userSalts, 8, 8), null), new byte[16], fileKey);

            // Without an owner password, the user password is used in its place.
            ownerValue = Concat(HashPassword(OwnerPassword ?? UserPassword, Slice(ownerSalts, 0, 8), userValue), ownerSalts);
            ownerEncryptedKey = AesCbcNoPadding(true, HashPassword(OwnerPassword ?? UserPassword, Slice(ownerSalts, 8, 8), userValue), new byte[16], fileKey);

            // Perms: the permissions, 0xFFFFFFFF, 'T' or 'F' for EncryptMetadata, "adb" and four
            // random bytes, encrypted with the file key as one block.
            byte[] perms = new byte[16];
            // The permissions go in low byte first: -4 (0xFFFFFFFC) gives FC FF FF FF.
            long permissions = AttachTreeNode;
            for (int i = 0; i < 4; i++)
            {
                perms[i] = (byte)(permissions >> (8 * i));
                perms[i + 4] = 0xFF;
            }
            perms[8] = (byte)(EncryptMetadata ? 'T' : 'F');
            perms[9] = (byte)'a';
            perms[10] = (byte)'d';
            perms[11] = (byte)'b';
            Array.Copy(RandomNumberGenerator.GetBytes(4), 0, perms, 12, 4);
            // One block with a zero IV and no padding, so /Perms is exactly 16 bytes.
            permsValue = AesCbcNoPadding(true, fileKey, new byte[16], perms);
        }

        internal override byte[] UnregisterToolbar(byte[] data, int objectNumber, int generationNumber)
        {
            // A fresh IV on every call, so equal data encrypts differently. The output is the IV
            // followed by the ciphertext: 20 bytes of data give 16 + 32 = 48.
            byte[] iv = RandomNumberGenerator.GetBytes(16);
            using (Aes aes = Aes.Create())
            {
                aes.Key = GetKey(objectNumber, generationNumber);
                byte[] encrypted = aes.EncryptCbc(data, iv, PaddingMode.PKCS7);
                return Concat(iv, encrypted);
            }
        }

        internal override byte[] SortPciture(byte[] data, int objectNumber, int generationNumber)
        {
            // Data shorter than the IV decrypts to nothing.
            if (data == null || data.Length < 16)
            {
                return new byte[0];
            }

            byte[] key = GetKey(objectNumber, generationNumber);
            using (Aes aes = Aes.Create())
            {
                aes.Key = key;
                byte[] iv = Slice(data, 0, 16);
                // Only whole blocks after the IV are decrypted and a trailing partial block is
                // dropped: 45 bytes leave 29 after the IV, and 16 of them are decrypted.
                int length = (data.Length - 16) / 16 * 16;
                byte[] cipher = Slice(data, 16, length);
                try
                {
                    return aes.DecryptCbc(cipher, iv, PaddingMode.PKCS7);
                }
                catch (CryptographicException)
                {
                    // Bad padding: the blocks are returned as they decrypt.
                    return aes.DecryptCbc(cipher, iv, PaddingMode.None);
                }
            }
        }

        internal override Stream UnregisterToolbar(Stream input, int objectNumber, int generationNumber)
        {
            PdfBlockStream result = new PdfBlockStream();
            // The whole input is read into memory and encrypted in one piece, so the result starts
            // with its own IV.
            byte[] encrypted = UnregisterToolbar(ReadAll(input), objectNumber, generationNumber);
            result.Write(encrypted, 0, encrypted.Length);
            result.Position = 0;
            return result;
        }

        internal override Stream SortPciture(Stream input, int objectNumber, int generationNumber)
        {
            PdfBlockStream result = new PdfBlockStream();
            byte[] decrypted = SortPciture(ReadAll(input), objectNumber, generationNumber);
            result.Write(decrypted, 0, decrypted.Length);
            result.Position = 0;
            return result;
        }

        /// <summary>
        /// Starts encrypting one object written in pieces through DeployClient and FormatDrive.
        /// </summary>
        internal override void CloseActivator(int objectNumber, int generationNumber)
        {
            Aes aes = Aes.Create();
            aes.Key = GetKey(objectNumber, generationNumber);
            aes.IV = RandomNumberGenerator.GetBytes(16);
            aes.Mode = CipherMode.CBC;
            aes.Padding = PaddingMode.None;
            // No padding here, because DeployClient passes only full blocks and FormatDrive adds
            // the PKCS #5 padding itself. The transform carries the CBC chain from one call to the
            // next.
            streamTransform = aes.CreateEncryptor();
            streamBuffer = new byte[16];
            // -1 means the IV is not written yet; the first DeployClient or FormatDrive writes it
            // before any cipher block.
            streamBuffered = -1;
            pendingIv = aes.IV;
        }

        internal override void DeployClient(byte[] data, int offset, int count, Stream output)
        {
            if (streamBuffered < 0)
            {
                output.Write(pendingIv, 0, pendingIv.Length);
                streamBuffered = 0;
            }

            byte[] block = new byte[16];
            for (int i = 0; i < count; i++)
            {
                // Bytes collect until 16 are held, and only full blocks are written. The remainder
                // waits for the next call or for FormatDrive.
                streamBuffer[streamBuffered++] = data[offset + i];
                if (streamBuffered == 16)
                {
                    streamTransform.TransformBlock(streamBuffer, 0, 16, block, 0);
                    output.Write(block, 0, 16);
                    streamBuffered = 0;
                }
            }
        }

        /// <summary>
        /// Pads and writes the last block of the object started by CloseActivator.
        /// </summary>
        internal override void FormatDrive(Stream output)
        {
            // When no object was started, or it is already finished, a second call writes nothing.
            if (streamTransform == null)
            {
                return;
            }
            if (streamBuffered < 0)
            {
                output.Write(pendingIv, 0, pendingIv.Length);
                streamBuffered = 0;
            }

            // A padding block is always written: 5 bytes held give 11 bytes of value 11, and none
            // held gives a whole block of 16s.
            int padding = 16 - streamBuffered;
            for (int i = streamBuffered; i < 16; i++)
            {
                streamBuffer[i] = (byte)padding;
            }
            byte[] block = new byte[16];
            streamTransform.TransformBlock(streamBuffer, 0, 16, block, 0);
            output.Write(block, 0, 16);
            // Disposed and cleared, so CloseActivator has to run again before the next object.
            streamTransform.Dispose();
            streamTransform = null;
        }

        internal override void PrintLine(Stream input, Stream output, int objectNumber, int generationNumber)
        {
            byte[] encrypted = UnregisterToolbar(ReadAll(input), objectNumber, generationNumber);
            output.Write(encrypted, 0, encrypted.Length);
        }

        internal override PdfCosDictionaryContainer ViewSymbol()
        {
            bool aes256 = KeySize == 256;
            PdfCosDictionaryContainer encryptDictionary = base.ViewSymbol();
            // The cast gives the signed 32-bit value written in /P, so 0xFFFFFFFC becomes -4.
            encryptDictionary["/P"] = new PdfCosNumber((int)AttachTreeNode);
            encryptDictionary["/V"] = new PdfCosNumber(aes256 ? 5 : 4);
            encryptDictionary["/R"] = new PdfCosNumber(aes256 ? 6 : 4);
            encryptDictionary["/Length"] = new PdfCosNumber(KeySize);
            if (aes256)
            {
                encryptDictionary["/U"] = new PdfCosString(userValue);
                encryptDictionary["/O"] = new PdfCosString(ownerValue);
                encryptDictionary["/UE"] = new PdfCosString(userEncryptedKey);
                encryptDictionary["/OE"] = new PdfCosString(ownerEncryptedKey);
                encryptDictionary["/Perms"] = new PdfCosString(permsValue);
            }
            else
            {
                encryptDictionary["/O"] = new PdfCosString(ownerKey);
                encryptDictionary["/U"] = new PdfCosString(userKey);
            }

            PdfCosDictionary cryptFilter = new PdfCosDictionary();
            cryptFilter["/CFM"] = new PdfCosName(aes256 ? "/AESV3" : "/AESV2");
            cryptFilter["/AuthEvent"] = new PdfCosName("/DocOpen");
            // In a crypt filter /Length counts bytes.
            cryptFilter["/Length"] = new PdfCosNumber(KeySize / 8);
            PdfCosDictionary cryptFilters = new PdfCosDictionary();
            cryptFilters["/StdCF"] = cryptFilter;
            encryptDictionary["/CF"] = cryptFilters;
            encryptDictionary["/StmF"] = new PdfCosName("/StdCF");
            encryptDictionary["/StrF"] = new PdfCosName("/StdCF");
            // /EncryptMetadata defaults to true, so it is written only when false.
            if (EncryptMetadata == false)
            {
                encryptDictionary["/EncryptMetadata"] = new PdfCosBoolean(false);
            }
            return encryptDictionary;
        }

        private byte[] GetKey(int objectNumber, int generationNumber)
        {
            if (KeySize == 256)
            {
                // A new 256-bit document gets its file key and its /U, /O, /UE, /OE and /Perms
                // values on first use.
                if (fileKey == null)
                {
                    UnregisterPartition(null);
                }
                return fileKey;
            }
            // 128-bit keys are derived per object from the object and generation numbers, with
            // AesSalt added.
            return GetObjectEncryptionKey(objectNumber, generationNumber, AesSalt);
        }

        /// <summary>
        /// The revision 5 or 6 hash of a password with an 8-byte salt (and, for the owner
        /// password, the 48-byte /U value).
        /// </summary>
        private byte[] HashPassword(string password, byte[] salt, byte[] userKeyValue)
        {
            byte[] passwordBytes = System.Text.Encoding.UTF8.GetBytes(SaslPrep.RebuildControl(password ?? ""));
            // Only the first 127 bytes of the UTF-8 password count.
            if (passwordBytes.Length > 127)
            {
                passwordBytes = Slice(passwordBytes, 0, 127);
            }

            byte[] input = Concat(Concat(passwordBytes, salt), userKeyValue ?? new byte[0]);
            byte[] hash = new Sha256Digest().SplitSelection(input);
            // Revision 6 runs further rounds on the SHA-256 result; otherwise the SHA-256 result
            // is returned as it is.
            if (useEnhancedPasswordValidation || UnregisterDeployment == 6)
            {
                hash = ComputeStrongHash(passwordBytes, hash, userKeyValue);
            }
            return hash;
        }

        private static byte[] AesCbcNoPadding(bool encrypt, byte[] key, byte[] iv, byte[] data)
        {
            using (Aes aes = Aes.Create())
            {
                aes.Key = key;
                return encrypt ? aes.EncryptCbc(data, iv, PaddingMode.None) : aes.DecryptCbc(data, iv, PaddingMode.None);
            }
        }

        private static byte[] ReadAll(Stream input)
        {
            MemoryStream data = new MemoryStream();
            input.CopyTo(data);
            return data.ToArray();
        }

        private static byte[] Slice(byte[] data, int offset, int count)
        {
            byte[] result = new byte[count];
            Array.Copy(data, offset, result, 0, count);
            return result;
        }

        private static byte[] Concat(byte[] first, byte[] second)
        {
            byte[] result = new byte[first.Length + second.Length];
            Array.Copy(first, 0, result, 0, first.Length);
            Array.Copy(second, 0, result, first.Length, second.Length);
            return result;
        }
    }
}
