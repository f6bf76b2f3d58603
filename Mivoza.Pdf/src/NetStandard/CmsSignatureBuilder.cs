using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using Mivoza.Pdf.DigitalSignatures;
using Mivoza.Pdf.DigitalSignatures.Asn1;

namespace Mivoza.Pdf.NetStandard
{
    /// <summary>
    /// Builds the Contents of a signature over the signed byte ranges: a detached CMS SignedData
    /// for a CMS or PAdES signature, or an RFC 3161 time-stamp token for a document time stamp.
    /// </summary>
    internal class CmsSignatureBuilder
    {
        /// <summary>
        /// Content-type and attribute object identifiers written into the CMS; each has to match
        /// the identifier a verifier looks for.
        /// </summary>
        private const string DataOid = "1.2.840.113549.1.7.1";
        private const string TimeStampTokenOid = "1.2.840.113549.1.9.16.2.14";
        private const string SignaturePolicyOid = "1.2.840.113549.1.9.16.2.15";
        private const string SigningCertificateV2Oid = "1.2.840.113549.1.9.16.2.47";
        private const string RevocationInfoArchivalOid = "1.2.840.113583.1.1.8";

        private ByteRangeStream source;
        private PdfCmsDigitalSignature signature;

        internal CmsSignatureBuilder(ByteRangeStream source)
        {
            this.source = source;
        }

        /// <summary>
        /// The object identifier of a digest algorithm.
        /// </summary>
        internal static string GetDigestAlgorithmOid(PdfDigitalSignatureDigestAlgorithm algorithm)
        {
            // These must stay in step with CreateHashAlgorithm and GetHashAlgorithmName; an
            // unlisted value throws.
            switch (algorithm)
            {
                case PdfDigitalSignatureDigestAlgorithm.Sha1:
                    return "1.3.14.3.2.26";
                case PdfDigitalSignatureDigestAlgorithm.Sha256:
                    return "2.16.840.1.101.3.4.2.1";
                case PdfDigitalSignatureDigestAlgorithm.Sha384:
                    return "2.16.840.1.101.3.4.2.2";
                case PdfDigitalSignatureDigestAlgorithm.Sha512:
                    return "2.16.840.1.101.3.4.2.3";
            }
            throw new ArgumentOutOfRangeException("algorithm");
        }

        /// <summary>
        /// A new instance of the digest algorithm, to be disposed by the caller.
        /// </summary>
        internal static HashAlgorithm CreateHashAlgorithm(PdfDigitalSignatureDigestAlgorithm algorithm)
        {
            switch (algorithm)
            {
                case PdfDigitalSignatureDigestAlgorithm.Sha1:
                    return SHA1.Create();
                case PdfDigitalSignatureDigestAlgorithm.Sha256:
                    return SHA256.Create();
                case PdfDigitalSignatureDigestAlgorithm.Sha384:
                    return SHA384.Create();
                case PdfDigitalSignatureDigestAlgorithm.Sha512:
                    return SHA512.Create();
            }
            throw new ArgumentOutOfRangeException("algorithm");
        }

        private static HashAlgorithmName GetHashAlgorithmName(PdfDigitalSignatureDigestAlgorithm algorithm)
        {
            switch (algorithm)
            {
                case PdfDigitalSignatureDigestAlgorithm.Sha1:
                    return HashAlgorithmName.SHA1;
                case PdfDigitalSignatureDigestAlgorithm.Sha384:
                    return HashAlgorithmName.SHA384;
                case PdfDigitalSignatureDigestAlgorithm.Sha512:
                    return HashAlgorithmName.SHA512;
                // Any other value maps to SHA-256 here, while the two lookups above throw instead.
                default:
                    return HashAlgorithmName.SHA256;
            }
        }

        /// <summary>
        /// Takes the signature whose certificate, digest, chain, handlers and collected
        /// revocation data the CMS is built from.
        /// </summary>
        internal void SetSignature(PdfCmsDigitalSignature signature)
        {
            this.signature = signature;
        }

        /// <summary>
        /// The DER encoding of the detached CMS SignedData over the byte ranges.
        /// </summary>
        internal byte[] ComputeSignedData()
        {
            if (signature == null)
                throw new InvalidOperationException("No signature to compute.");
            X509Certificate2 certificate = signature.Certificate;
            if (certificate == null)
                throw new InvalidOperationException("The signature has no certificate.");

            // The whole signed byte range is read into memory.
            byte[] data = ReadSource();
            // Detached: the content is not embedded, and only the signature over the ranges is
            // stored.
            SignedCms cms = new SignedCms(new ContentInfo(new Oid(DataOid), data), true);

            CmsSigner signer;
            // The external path is taken whenever a handler is set, even if the certificate has a
            // private key.
            if (signature.OnComputeSignature != null || !certificate.HasPrivateKey)
            {
                if (signature.OnComputeSignature == null)
                    throw new InvalidOperationException("The certificate has no private key and OnComputeSignature is not set.");
                // External signing supports RSA keys only.
                RSA publicKey = certificate.GetRSAPublicKey();
                if (publicKey == null)
                    throw new NotSupportedException("External signing needs an RSA certificate.");
                signer = new CmsSigner(SubjectIdentifierType.IssuerAndSerialNumber, certificate, new ExternalRsa(publicKey, signature.OnComputeSignature, signature.SignatureDigestAlgorithm));
            }
            else
            {
                signer = new CmsSigner(SubjectIdentifierType.IssuerAndSerialNumber, certificate);
            }

            signer.DigestAlgorithm = new Oid(GetDigestAlgorithmOid(signature.SignatureDigestAlgorithm));
            // The signer certificate is not added automatically; the CMS holds only the
            // certificates returned by UpdateAspect.
            signer.IncludeOption = X509IncludeOption.None;
            List<X509Certificate2> certificates = signature.UpdateAspect(false);
            for (int i = 0; i < certificates.Count; i++)
            {
                signer.Certificates.Add(certificates[i]);
            }

            bool pades = signature is PdfPadesDigitalSignature;
            if (pades)
            {
                // CAdES: the signing certificate is bound by its SHA-256 hash (ESSCertIDv2 with
                // the default algorithm), and the time is not a signed attribute.
                Asn1Sequence certId = new Asn1Sequence();
                certId.PublishServer.Add(new Asn1OctetString(SHA256.HashData(certificate.RawData)));
                // SigningCertificateV2 is a sequence holding a sequence of ESSCertIDv2, each
                // holding only the hash.
                Asn1Sequence certIds = new Asn1Sequence();
                certIds.PublishServer.Add(certId);
                Asn1Sequence signingCertificate = new Asn1Sequence();
                signingCertificate.PublishServer.Add(certIds);
                signer.SignedAttributes.Add(new AsnEncodedData(SigningCertificateV2Oid, signingCertificate.SplitQueue()));
            }
            else
            {
                // Non-PAdES signatures get a UTC signing time and, when any was collected, the
                // revocation data as signed attributes.
                signer.SignedAttributes.Add(new Pkcs9SigningTime(signature.SignatureDate.ToUniversalTime()));
                byte[] revocationInfo = GetRevocationInfo();
                if (revocationInfo != null)
                {
                    signer.SignedAttributes.Add(new AsnEncodedData(RevocationInfoArchivalOid, revocationInfo));
                }
            }

            // The policy value is added as already-encoded bytes, for both signature kinds.
            if (signature.SignaturePolicyIdentifier != null)
            {
                signer.SignedAttributes.Add(new AsnEncodedData(SignaturePolicyOid, signature.SignaturePolicyIdentifier));
            }

            List<AsnEncodedData> extraAttributes = signature.SearchPartition();
            for (int i = 0; i < extraAttributes.Count; i++)
            {
                signer.SignedAttributes.Add(extraAttributes[i]);
            }

            // true means silent, so no certificate selection prompt is shown.
            cms.ComputeSignature(signer, true);

            // The signature time stamp covers the signature value, so it can only be requested
            // after ComputeSignature. It is added as an unsigned attribute, which leaves the
            // signed bytes unchanged.
            if (signature.OnSignatureTimestampNeeded != null)
            {
                // Only one signer is ever added, so it is at index 0.
                SignerInfo signerInfo = cms.SignerInfos[0];
                byte[] token = GetTimeStampToken(signerInfo.GetSignature(), signature.TimestampDigestAlgorithm, signature.OnSignatureTimestampNeeded);
                signerInfo.AddUnsignedAttribute(new AsnEncodedData(TimeStampTokenOid, token));
            }

            return cms.Encode();
        }

        /// <summary>
        /// The time-stamp token over the byte ranges, for a document time stamp.
        /// </summary>
        internal byte[] ComputeDocumentTimeStamp(PdfDigitalSignatureDigestAlgorithm algorithm, SignatureTimestampNeeded timestampNeeded)
        {
            if (timestampNeeded == null)
                throw new InvalidOperationException("OnSignatureTimestampNeeded must be set to time-stamp the document.");

            return GetTimeStampToken(ReadSource(), algorithm, timestampNeeded);
        }

        private byte[] ReadSource()
        {
            MemoryStream data = new MemoryStream();
            source.Rewind();
            source.CopyTo(data);
            return data.ToArray();
        }

        private static byte[] GetTimeStampToken(byte[] message, PdfDigitalSignatureDigestAlgorithm algorithm, SignatureTimestampNeeded timestampNeeded)
        {
            byte[] hash;
            using (HashAlgorithm hashAlgorithm = CreateHashAlgorithm(algorithm))
            {
                hash = hashAlgorithm.ComputeHash(message);
            }

            // No nonce and no policy are requested, and the time-stamp authority is asked to
            // include its certificate.
            Rfc3161TimestampRequest request = Rfc3161TimestampRequest.CreateFromHash(hash, GetHashAlgorithmName(algorithm), null, default(ReadOnlyMemory<byte>?), true, null);
            PdfTimeStampEventData eventData = new PdfTimeStampEventData(hash, request.Encode());
            // The handler may set TimeStampToken directly, or set only the raw TimeStampResponse
            // for it to be processed below.
            timestampNeeded(eventData);

            if (eventData.TimeStampToken == null)
            {
                if (eventData.TimeStampResponse == null)
                    throw new InvalidOperationException("The time stamp handler returned no response.");

                int bytesConsumed;
                // ProcessResponse checks the response against the request and throws if they do
                // not match.
                Rfc3161TimestampToken token = request.ProcessResponse(eventData.TimeStampResponse, out bytesConsumed);
                eventData.TimeStampToken = token.AsSignedCms().Encode();
            }

            return eventData.TimeStampToken;
        }

        /// <summary>
        /// RevocationInfoArchival: the collected CRLs under [0] and OCSP responses under [1], or
        /// null when none was collected.
        /// </summary>
        private byte[] GetRevocationInfo()
        {
            // Returns null when nothing was collected, so the attribute is left out.
            if (signature.CrlInformation.Count == 0 && signature.OcspInformation.Count == 0)
                return null;

            Asn1Sequence revocationInfo = new Asn1Sequence();
            // 0xA0 and 0xA1 are the constructed context-specific tags [0] and [1].
            AddRevocationValues(revocationInfo, 0xA0, signature.CrlInformation);
            AddRevocationValues(revocationInfo, 0xA1, signature.OcspInformation);
            return revocationInfo.SplitQueue();
        }

        private static void AddRevocationValues(Asn1Sequence revocationInfo, int tag, List<byte[]> values)
        {
            // An empty list adds nothing, so either tag may be absent.
            if (values.Count == 0)
                return;

            Asn1Sequence list = new Asn1Sequence();
            for (int i = 0; i < values.Count; i++)
            {
                // Each CRL or OCSP response is inserted as the bytes it already holds, without
                // being re-encoded.
                list.PublishServer.Add(new Asn1EncodedData(values[i]));
            }
            Asn1ContextSpecificSequence tagged = new Asn1ContextSpecificSequence(tag, false);
            tagged.PublishServer.Add(list);
            revocationInfo.PublishServer.Add(tagged);
        }

        /// <summary>
        /// An RSA key whose private operation is done by the OnComputeSignature handler.
        /// </summary>
        private class ExternalRsa : RSA
        {
            private RSA publicKey;
            private ComputeSignature computeSignature;
            private PdfDigitalSignatureDigestAlgorithm digestAlgorithm;

            internal ExternalRsa(RSA publicKey, ComputeSignature computeSignature, PdfDigitalSignatureDigestAlgorithm digestAlgorithm)
            {
                this.publicKey = publicKey;
                this.computeSignature = computeSignature;
                this.digestAlgorithm = digestAlgorithm;
                // The key size mirrors the certificate key so CmsSigner sees a matching size.
                KeySizeValue = publicKey.KeySize;
                LegalKeySizesValue = new KeySizes[] { new KeySizes(publicKey.KeySize, publicKey.KeySize, 0) };
            }

            public override RSAParameters ExportParameters(bool includePrivateParameters)
            {
                // Private parameters are never exported; only the public part is.
                if (includePrivateParameters)
                    throw new CryptographicException("The private key is held outside.");
                return publicKey.ExportParameters(false);
            }

            public override void ImportParameters(RSAParameters parameters)
            {
                throw new NotSupportedException();
            }

            public override byte[] SignHash(byte[] hash, HashAlgorithmName hashAlgorithm, RSASignaturePadding padding)
            {
                // Only PKCS #1 v1.5 is supported. The handler receives the hash together with the
                // signature's own digest algorithm, not the hashAlgorithm argument.
                if (padding != RSASignaturePadding.Pkcs1)
                    throw new CryptographicException("Only PKCS #1 v1.5 signatures are computed outside.");
                byte[] value = computeSignature(hash, digestAlgorithm);
                if (value == null)
                    throw new CryptographicException("OnComputeSignature returned no signature.");
                return value;
            }

            public override bool VerifyHash(byte[] hash, byte[] signature, HashAlgorithmName hashAlgorithm, RSASignaturePadding padding)
            {
                // Verification uses the certificate's public key.
                return publicKey.VerifyHash(hash, signature, hashAlgorithm, padding);
            }

            protected override void Dispose(bool disposing)
            {
                base.Dispose(disposing);
            }
        }
    }
}
