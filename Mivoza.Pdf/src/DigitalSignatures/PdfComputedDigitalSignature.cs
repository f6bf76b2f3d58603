/*
 * Reads an existing signature dictionary from a signed PDF and gets the signature's pieces out of
 * it. GetSignatureData turns the hex Contents string into bytes, and DecodeSignature parses those
 * bytes into ASN.1 objects. GetSignerInfo then walks those objects to the signer-info sequence,
 * and both the certificate and the digest algorithm are read from that sequence. Those two results
 * are cached in the inherited fields certificate and digestAlgorithm. Separately, the ByteRange
 * pairs (offset, length) drive SaveSignedCopy, GetSignedBytes and CopyRange, which copy the
 * covered parts of the signed file.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.CompilerServices;
using System.Security.Cryptography.X509Certificates;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.DigitalSignatures.Asn1;
using Mivoza.Pdf.NetStandard;

namespace Mivoza.Pdf.DigitalSignatures
{
    /// <summary>
    /// Represents signature dictionary with provided signature information.
    /// </summary>
    public class PdfComputedDigitalSignature : PdfBaseDigitalSignature
    {
        #region Fields

        #endregion

        /// <summary>
        /// Every member reads the dictionary through the SignaturePlaceholderDictionary stored in
        /// CopyStream, not through the signatureDictionary argument directly.
        /// </summary>
        internal PdfComputedDigitalSignature(PdfCosDictionary signatureDictionary)
        {
            CopyStream = new SignaturePlaceholderDictionary(signatureDictionary);
            CopyStream.HideActivator = false;
        }

        /// <summary>
        /// Gets the cos dictionary.
        /// </summary>
        public PdfCosDictionary CosDictionary
        {
            get
            {
                // Returns the SignaturePlaceholderDictionary wrapper built in the constructor,
                // seen through its PdfCosDictionary type.
                return CopyStream;
            }
        }

        /// <summary>
        /// Gets the digital signature certificate if one is applied to signature.
        /// </summary>
        public override X509Certificate2 Certificate
        {
            get
            {
                // The cache only holds a non-null result. If the signer certificate cannot be
                // found, every read decodes and walks the ASN.1 data again.
                if (certificate == null)
                {
                    Asn1Object[] asn1Objects = DecodeSignature();
                    certificate = ExtractCertificate(asn1Objects);
                }
                return certificate;
            }
        }

        /// <summary>
        /// Gets the signature digest algorithm.
        /// </summary>
        public override PdfDigitalSignatureDigestAlgorithm SignatureDigestAlgorithm
        {
            get
            {
                // Unknown doubles as "not computed yet". An unrecognized or missing algorithm is
                // therefore decoded again on every read.
                if (digestAlgorithm == PdfDigitalSignatureDigestAlgorithm.Unknown)
                {
                    Asn1Object[] asn1Objects = DecodeSignature();
                    digestAlgorithm = ExtractDigestAlgorithm(asn1Objects);
                }
                return digestAlgorithm;
            }
        }

        /// <summary>
        /// Gets signature data from signature dictionary as string.
        /// </summary>
        /// <returns>Signature data as string or null.</returns>
        public string GetRawSignatureData()
        {
            string result = null;
            // Only a PdfCosRawString counts here. A missing Contents entry or any other object
            // type yields null.
            PdfCosRawString str = CopyStream[PdfNames.Contents] as PdfCosRawString;
            if (str != null)
            {
                result = str.Value;
            }

            return result;
        }

        /// <summary>
        /// Gets the signature data.
        /// </summary>
        /// <returns>Signature as byte array.</returns>
        public byte[] GetSignatureData()
        {
            byte[] result = null;
            string text = GetRawSignatureData();
            // The raw value keeps its delimiters, so only the hex form "<...>" is decoded; any
            // other form returns null.
            if (text != null && text.StartsWith("<") && text.EndsWith(">"))
            {
                text = text.Substring(1, text.Length - 2);
                // Each byte takes two hex digits, and an odd trailing digit is dropped. For
                // example "<3082AB>" becomes "3082AB", which has length 6 and gives 3 bytes: 0x30,
                // 0x82, 0xAB.
                result = new byte[text.Length / 2];

                byte b = 0;
                for (int i = 0; i < result.Length; i++)
                {
                    // If the pair is not valid hex, TryParse sets b to 0, so that byte is stored
                    // as zero.
                    bool flag = byte.TryParse(text.Substring(2 * i, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out b);
                    result[i] = b;
                }
            }
            return result;
        }

        /// <summary>
        /// Writes signed document bytes to output stream.
        /// </summary>
        /// <param name="signedFile">Source signed file.</param>
        /// <param name="output">Output stream.</param>
        /// <exception cref="System.InvalidOperationException">Invalid signature data -> Signed PDF file processing exception.</exception>
        public void SaveSignedCopy(Stream signedFile, Stream output)
        {
            // GetByteRange throws InvalidOperationException when ByteRange is missing, empty, or
            // has an odd number of entries.
            long[] array = GetByteRange();
            byte[] buffer = new byte[65536];
            // With exactly two ranges, the first range is copied, then the raw Contents string
            // (brackets included) is passed to PdfTokenWriter.ConnectPage on the output, then the
            // second range is copied.
            if (array.Length == 4)
            {
                CopyRange(signedFile, array[0], array[1], output, buffer);
                string rawSignatureData = GetRawSignatureData();
                if (rawSignatureData != null)
                {
                    PdfTokenWriter.ConnectPage(output, rawSignatureData);
                }
                CopyRange(signedFile, array[2], array[3], output, buffer);
            }
            else
            {
                // Any other even count just joins each (offset, length) range in order, so the
                // bytes between ranges are left out. For example [0,100,200,50] writes bytes 0–99
                // and then 200–249.
                for (int num = 0; num < array.Length; num += 2)
                {
                    CopyRange(signedFile, array[num], array[num + 1], output, buffer);
                }
            }
        }

        /// <summary>
        /// Gets the signed bytes.
        /// </summary>
        /// <param name="signedFile">The signed file.</param>
        /// <returns>Signed bytes.</returns>
        public byte[] GetSignedBytes(Stream signedFile)
        {
            long[] byteRange = GetByteRange();
            // The same offset/length pairs are read through ByteRangeStream. ReadAll returns the
            // bytes that ByteRange says the signature covers.
            ByteRangeStream contentStream = new ByteRangeStream(signedFile, byteRange);
            return contentStream.ReadAll();
        }

        /// <summary>
        /// Decodes the signature and returns the ASN.1 objects.
        /// </summary>
        /// <returns>ASN.1 objects.</returns>
        public Asn1Object[] DecodeSignature()
        {
            Asn1Object[] asn1Objects = null;
            // With no hex Contents, the method returns null rather than an empty array, and the
            // Certificate and SignatureDigestAlgorithm paths check for that.
            byte[] signatureData = GetSignatureData();
            if (signatureData != null)
            {
                List<BerElement> list = BerReader.ParseElements(signatureData, 999);
                List<Asn1Object> list2 = new List<Asn1Object>();
                // BER elements are turned into Asn1Object instances and appended to list2.
                // Top-level order is kept, and callers read index 0 as the ContentInfo.
                Asn1ObjectBuilder.AddObjects(list, list2);
                asn1Objects = list2.ToArray();
            }
            return asn1Objects;
        }

        /// <summary>
        /// Hashes the stream in 64 KiB chunks. TransformBlock handles each chunk until the running
        /// total equals content.Length; that last chunk goes to TransformFinalBlock so that Hash is
        /// filled in.
        /// </summary>
        private byte[] ComputeHash(ByteRangeStream content, System.Security.Cryptography.HashAlgorithm hashAlgorithm)
        {
            byte[] array = new byte[65536];
            int num = 0;
            int num2;
            while ((num2 = content.Read(array, 0, array.Length)) > 0)
            {
                num += num2;
                if (num == content.Length)
                {
                    hashAlgorithm.TransformFinalBlock(array, 0, num2);
                }
                else
                {
                    hashAlgorithm.TransformBlock(array, 0, num2, array, 0);
                }
            }
            return hashAlgorithm.Hash;
        }

        private long[] GetByteRange()
        {
            // ByteRange must already be a parsed array here. Any other object type, including a
            // raw string, counts as missing.
            PdfCosArray pdfCosArray = CopyStream[PdfNames.ByteRange] as PdfCosArray;
            if (pdfCosArray == null)
            {
                throw new InvalidOperationException("ByteRange entry is missing from the signature dictionary");
            }
            // The integers are widened to long for stream positions, and they are read as
            // consecutive (offset, length) pairs.
            int[] array = pdfCosArray.SaveEditor();
            if (array.Length == 0)
            {
                throw new InvalidOperationException("ByteRange entry is empty");
            }
            // An odd count would leave an offset without a length, which would break the pairwise
            // loops in SaveSignedCopy.
            if (array.Length % 2 == 1)
            {
                throw new InvalidOperationException("ByteRange entry has an invalid number of elements");
            }
            long[] array2 = new long[array.Length];
            for (int i = 0; i < array2.Length; i++)
            {
                array2[i] = array[i];
            }

            return array2;
        }

        /// <summary>
        /// Seeks to offset and copies length bytes using the shared buffer. For example, length
        /// 70000 with a 65536 buffer copies 65536 bytes and then 4464; the next request asks for 0
        /// bytes, gets 0, and the loop ends. The loop also ends early if the source runs out.
        /// </summary>
        private void CopyRange(Stream source, long offset, long length, Stream destination, byte[] buffer)
        {
            source.Position = offset;
            int num = source.Read(buffer, 0, Math.Min((int)length, buffer.Length));
            while (num > 0)
            {
                destination.Write(buffer, 0, num);
                length -= num;
                num = source.Read(buffer, 0, Math.Min((int)length, buffer.Length));
            }
        }

        private X509Certificate2 ExtractCertificate(Asn1Object[] asn1Objects)
        {
            // Only the first top-level object is used. If it is not an Asn1Sequence, the cast
            // gives null and GetSignerInfo returns null for it.
            if (asn1Objects == null || asn1Objects.Length == 0)
            {
                return null;
            }
            return FindSignerCertificate(asn1Objects[0] as Asn1Sequence);
        }

        /// <summary>
        /// Checks the expected nesting one level at a time and returns null at the first mismatch:
        /// an object identifier first, then a context-specific wrapper with SplitControl 0, then a
        /// sequence of at least four items whose last item is a one-element set holding the
        /// signer-info sequence.
        /// </summary>
        private Asn1Sequence GetSignerInfo(Asn1Sequence contentInfo, out Asn1Sequence signedData)
        {
            signedData = null;
            // Asn1Object contentInfo
            if (contentInfo == null || contentInfo.Count == 0)
            {
                return null;
            }
            Asn1Object asn1Object = contentInfo[0];
            Asn1ObjectIdentifier asn1ObjectIdentifier = asn1Object as Asn1ObjectIdentifier;
            if (asn1ObjectIdentifier == null)
            {
                return null;
            }
            // The dotted identifier string must match exactly; any other content type stops the
            // walk.
            if (asn1ObjectIdentifier.Value != "1.2.840.113549.1.7.2")
            {
                return null;
            }

            // Asn1Object content
            Asn1Object asn1Object2 = contentInfo[1];
            Asn1ContextSpecificSequence asn1ContextSpecificSequence = asn1Object2 as Asn1ContextSpecificSequence;
            if (asn1ContextSpecificSequence == null || asn1ContextSpecificSequence.SplitControl != 0)
            {
                return null;
            }
            Asn1Object asn1Object3 = asn1ContextSpecificSequence[0];
            Asn1Sequence asn1Sequence = asn1Object3 as Asn1Sequence;
            signedData = asn1Sequence;
            // signedData is set before this count check, so callers can get a non-null signedData
            // even when the method returns null.
            if (asn1Sequence == null || asn1Sequence.Count < 4)
            {
                return null;
            }
            // Asn1Object userInfo
            Asn1Object asn1Object4 = asn1Sequence[asn1Sequence.Count - 1];
            Asn1Set asn1Set = asn1Object4 as Asn1Set;
            // A set with more than one signer-info entry is rejected, so only single-signer data
            // goes on.
            if (asn1Set == null || asn1Set.Count != 1)
            {
                return null;
            }
            Asn1Object asn1Object5 = asn1Set[0];
            Asn1Sequence asn1Sequence2 = asn1Object5 as Asn1Sequence;
            // The signer-info sequence must hold 5 to 7 items; callers then read indexes 1 and 2
            // directly.
            if (asn1Sequence2 == null || asn1Sequence2.Count < 5 || asn1Sequence2.Count > 7)
            {
                return null;
            }
            // Asn1Object signerInfo
            return asn1Sequence2;
        }

        private X509Certificate2 FindSignerCertificate(Asn1Sequence contentInfo)
        {
            X509Certificate2 result = null;
            Asn1Sequence signedData;
            Asn1Sequence asn1Sequence = GetSignerInfo(contentInfo, out signedData);
            if (asn1Sequence == null)
            {
                return null;
            }
            // Asn1Sequence issuerAndSerialNumber
            Asn1Object asn1Object = asn1Sequence[1];
            Asn1ContextSpecificSequence asn1ContextSpecificSequence = asn1Object as Asn1ContextSpecificSequence;
            if (asn1ContextSpecificSequence != null)
            {
                if (asn1ContextSpecificSequence.SplitControl != 0)
                {
                    return null;
                }
            }
            else
            {
                Asn1Sequence asn1Sequence2 = asn1Object as Asn1Sequence;
                if (asn1Sequence2 == null || asn1Sequence2.Count != 2)
                {
                    return null;
                }
                Asn1Object asn1Object2 = asn1Sequence2[1];
                Asn1Integer asn1Integer = asn1Object2 as Asn1Integer;
                if (asn1Integer == null)
                {
                    return null;
                }
                // Index 3 is always present here, because GetSignerInfo only returns non-null when
                // signedData has at least four items.
                Asn1Object asn1Object3 = signedData[3];
                Asn1ContextSpecificSequence asn1ContextSpecificSequence2 = asn1Object3 as Asn1ContextSpecificSequence;
                if (asn1ContextSpecificSequence2 == null || asn1ContextSpecificSequence2.SplitControl != 0)
                {
                    return null;
                }
                for (int i = 0; i < asn1ContextSpecificSequence2.SplitControl; i++)
                {
                    Asn1Object asn1Object4 = asn1ContextSpecificSequence2[i];
                    Asn1Sequence asn1Sequence3 = asn1Object4 as Asn1Sequence;
                    if (asn1Sequence3 != null && asn1Sequence3.Count > 0)
                    {
                        Asn1Object asn1Object5 = asn1Sequence3[0];
                        Asn1Sequence asn1Sequence4 = asn1Object5 as Asn1Sequence;
                        if (asn1Sequence4 != null)
                        {
                            Asn1Object asn1Object6 = asn1Sequence4[1];
                            Asn1Integer asn1Integer2 = asn1Object6 as Asn1Integer;
                            if (asn1Integer2 != null && asn1Integer.Equals(asn1Integer2))
                            {
                                result = new X509Certificate2(asn1Sequence3.SplitQueue());
                                break;
                            }
                        }
                    }
                }
            }
            return result;
        }

        private PdfDigitalSignatureDigestAlgorithm ExtractDigestAlgorithm(Asn1Object[] asn1Objects)
        {
            if (asn1Objects == null || asn1Objects.Length == 0)
            {
                return PdfDigitalSignatureDigestAlgorithm.Unknown;
            }

            return GetDigestAlgorithm(asn1Objects[0] as Asn1Sequence);
        }

        private PdfDigitalSignatureDigestAlgorithm GetDigestAlgorithm(Asn1Sequence contentInfo)
        {
            PdfDigitalSignatureDigestAlgorithm result = PdfDigitalSignatureDigestAlgorithm.Unknown;
            Asn1Sequence signedData;
            Asn1Sequence asn1Sequence = GetSignerInfo(contentInfo, out signedData);
            if (asn1Sequence == null)
            {
                return result;
            }
            // Asn1Sequence digestAlgorithm
            Asn1Object asn1Object = asn1Sequence[2];
            Asn1Sequence asn1Sequence2 = asn1Object as Asn1Sequence;
            // Index 2 of the signer info must be a two-item sequence. A different shape leaves
            // Unknown.
            if (asn1Sequence2 != null && asn1Sequence2.Count == 2)
            {
                Asn1Object asn1Object2 = asn1Sequence2[0];
                Asn1ObjectIdentifier asn1ObjectIdentifier = asn1Object2 as Asn1ObjectIdentifier;
                if (asn1ObjectIdentifier == null)
                {
                    return result;
                }
                string value = asn1ObjectIdentifier.Value;
                // Maps the dotted identifier to the enum. For example, "2.16.840.1.101.3.4.2.2"
                // fails the first two tests and matches the third, giving Sha384. Any identifier
                // not listed stays Unknown.
                if (!(value == "1.3.14.3.2.26"))
                {
                    if (!(value == "2.16.840.1.101.3.4.2.1"))
                    {
                        if (!(value == "2.16.840.1.101.3.4.2.2"))
                        {
                            if (value == "2.16.840.1.101.3.4.2.3")
                            {
                                result = PdfDigitalSignatureDigestAlgorithm.Sha512;
                            }
                        }
                        else
                        {
                            result = PdfDigitalSignatureDigestAlgorithm.Sha384;
                        }
                    }
                    else
                    {
                        result = PdfDigitalSignatureDigestAlgorithm.Sha256;
                    }
                }
                else
                {
                    result = PdfDigitalSignatureDigestAlgorithm.Sha1;
                }
            }
            return result;
        }
    }
}
