/*
 * Prepares a PDF signature dictionary with default settings and gathers the revocation data that
 * goes into it. The parameterless constructor fills in the dictionary entries and the algorithm
 * defaults. UpdateAspect picks the certificates to use: either the signing certificate alone or a
 * chain built by X509Chain. TestStream turns consecutive chain pairs into OCSP requests, and
 * SplitSelection reads CRL distribution URLs from each certificate. Both raise user events and
 * append any returned responses to the shared ocspInformation and crlInformation lists.
 * SearchPlugin then sizes the Contents reservation from those lists, so it counts only the
 * responses gathered before it is called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.DigitalSignatures.Asn1;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;
using Mivoza.Pdf.DigitalSignatures.TimeStamp;
using Mivoza.Pdf.NetStandard;


namespace Mivoza.Pdf.DigitalSignatures
{
    /// <summary>
	/// Represents class for controlling PDF digital signature.
	/// </summary>
	public class PdfDigitalSignature : PdfBaseDigitalSignature
    {
        protected PdfDigitalSignatureDigestAlgorithm timeStampDigestAlgorithm;
        protected PdfDigitalSignatureDigestAlgorithm ocspDigestAlgorithm;
        protected PdfX509CertificateIncludeOption certificateIncludeOption;
        protected byte[] signaturePolicyIdentifier;
        /// <summary>
        /// Encoded OCSP responses, from OnOcspInformationNeeded handlers or added through
        /// OcspInformation; SearchPlugin adds each one's length plus 16 to the reservation.
        /// </summary>
        protected List<byte[]> ocspInformation;
        protected List<byte[]> crlInformation;

        /// <summary>
        /// Event which indicates that time stamp server is required and
        /// is called during signature process.
        /// </summary>
        public SignatureTimestampNeeded OnSignatureTimestampNeeded;

        /// <summary>
        /// Event which indicates that OCSP response is required and
        /// is called during signature process.
        /// </summary>
        /// <seealso cref="OcspInformation"/>
        public OcspInformationNeeded OnOcspInformationNeeded;

        /// <summary>
        /// Event which indicates that CRL response is required and
        /// is called during signature process.
        /// </summary>
        /// <seealso cref="CrlInformation"/>
        public CrlInformationNeeded OnCrlInformationNeeded;

        /// <summary>
        /// Wraps an existing signature dictionary and sets no defaults, so ocspInformation and
        /// crlInformation stay null and the algorithm fields keep their enum defaults.
        /// </summary>
        internal PdfDigitalSignature(PdfCosDictionary container)
        {
            CopyStream = new SignaturePlaceholderDictionary(container);
            CopyStream.HideActivator = false;
        }

        internal PdfDigitalSignature()
        {
            CopyStream = new SignaturePlaceholderDictionary(this);
            // Written as a raw string, so the bracketed blanks go into the output exactly as
            // given, with no string escaping.
            CopyStream[PdfNames.ByteRange] = new PdfCosRawString("[                                ]");
            CopyStream[PdfNames.Type] = PdfNames.Sig;
            CopyStream[PdfNames.Filter] = new PdfCosName("/Adobe.PPKLite");
            CopyStream[PdfNames.SubFilter] = new PdfCosName("/adbe.pkcs7.detached");
            // Signing time is taken from the local clock when the object is created, not when it
            // is saved.
            CopyStream[PdfNames.M] = new PdfCosString(PdfValueConverter.FormatPdfDate(DateTime.Now));
            // Reserves Contents as a raw hex string from the current contentsLength, two hex
            // digits per byte.
            string encodedContents = PdfValueConverter.ToHexString(new byte[contentsLength]);
            CopyStream[PdfNames.Contents] = new PdfCosRawString(encodedContents);
            // Defaults: SHA-256 for the signature and time stamp digests, SHA-1 for OCSP CertID
            // hashes, and only the end certificate embedded.
            digestAlgorithm = PdfDigitalSignatureDigestAlgorithm.Sha256;
            timeStampDigestAlgorithm = PdfDigitalSignatureDigestAlgorithm.Sha256;
            ocspDigestAlgorithm = PdfDigitalSignatureDigestAlgorithm.Sha1;
            certificateIncludeOption = PdfX509CertificateIncludeOption.EndCertOnly;
            ocspInformation = new List<byte[]>();
            crlInformation = new List<byte[]>();
        }

        /// <summary>
        /// Algorithm which will be used with time stamp fingerprint calculation.
        /// The default value is <see cref="PdfDigitalSignatureDigestAlgorithm.Sha256"/>.
        /// </summary>
        public PdfDigitalSignatureDigestAlgorithm TimestampDigestAlgorithm
        {
            get
            {
                return timeStampDigestAlgorithm;
            }
            set
            {
                // Unknown is the only value refused; any other enum value is stored as given.
                if (value == PdfDigitalSignatureDigestAlgorithm.Unknown)
                {
                    throw new ArgumentOutOfRangeException("TimestampDigestAlgorithm cannot be Unknown.");
                }

                timeStampDigestAlgorithm = value;
            }
        }

        /// <summary>
        /// Algorithm which will be used with OCSP request hash calculation.
        /// The default value is <see cref="PdfDigitalSignatureDigestAlgorithm.Sha1"/>.
        /// </summary>
        public PdfDigitalSignatureDigestAlgorithm OcspDigestAlgorithm
        {
            get
            {
                return ocspDigestAlgorithm;
            }
            set
            {
                // Same rule as TimestampDigestAlgorithm: the value is used by DeployMenuItem for
                // both the hash and its algorithm identifier.
                if (value == PdfDigitalSignatureDigestAlgorithm.Unknown)
                {
                    throw new ArgumentOutOfRangeException("OcspDigestAlgorithm cannot be Unknown.");
                }

                ocspDigestAlgorithm = value;
            }
        }

        /// <summary>
        /// Indicates how many certificates from root certificate chain to store in DER file.
        /// </summary>
        public PdfX509CertificateIncludeOption CertificateIncludeOption
        {
            get
            {
                return certificateIncludeOption;
            }
            set
            {
                certificateIncludeOption = value;
            }
        }
        /// <summary>
        /// Gets or sets the signature policy object identifier.
        /// <remarks>
        /// <para />
        /// The default value is null.
        /// </remarks>
        /// </summary>
        public byte[] SignaturePolicyIdentifier
        {
            get
            {
                return signaturePolicyIdentifier;
            }
            set
            {
                signaturePolicyIdentifier = value;
            }
        }

        /// <summary>
        /// OCSP response.
        /// </summary>
        public List<byte[]> OcspInformation { get { return ocspInformation; } }

        /// <summary>
        /// CRL response.
        /// </summary>
        public List<byte[]> CrlInformation { get { return crlInformation; } }

        /// <summary>
        /// Returns a new empty list on each call; derived types can override it to supply entries.
        /// </summary>
        internal virtual List<AsnEncodedData> SearchPartition()
        {
            List<AsnEncodedData> result = new List<AsnEncodedData>();

            return result;
        }

        internal override int SearchPlugin()
        {

            // Worked size: with a time stamp handler and one 1500-byte OCSP response, the result
            // is 0x2800 + 0x1000 + 1516 = 10240 + 4096 + 1516 = 15852.
            contentsLength = 0x2800;

            if (OnSignatureTimestampNeeded != null)
            {
                contentsLength += 0x1000;
            }

            // Each stored OCSP or CRL response reserves its own length plus 16 bytes, so responses
            // added after this call are not covered by the returned size.
            for (int i = 0; i < ocspInformation.Count; i++)
            {
                contentsLength += ocspInformation[i].Length + 16;
            }

            for (int i = 0; i < crlInformation.Count; i++)
            {
                contentsLength += crlInformation[i].Length + 16;
            }

            return contentsLength;
        }

        /// <summary>
        /// Returns the certificates to embed, ordered from the signing certificate up through the
        /// chain. keepRoot returns the whole chain, even under EndCertOnly or ExcludeRoot, because
        /// OCSP needs each issuer, up to the root as the issuer of the last link.
        /// </summary>
        internal virtual List<X509Certificate2> UpdateAspect(bool keepRoot)
        {
            List<X509Certificate2> result = new List<X509Certificate2>();

            switch (certificateIncludeOption)
            {
                case PdfX509CertificateIncludeOption.EndCertOnly:
                    {
                        // When keepRoot is true, EndCertOnly builds the full chain. Because
                        // keepRoot is true, the ExcludeRoot trim below is skipped and the root
                        // stays in the list.
                        if (keepRoot)
                        {
                            goto case PdfX509CertificateIncludeOption.ExcludeRoot;
                        }

                        result.Add(certificate);
                        break;
                    }
                case PdfX509CertificateIncludeOption.ExcludeRoot:
                case PdfX509CertificateIncludeOption.WholeChain:
                    {
                        System.Security.Cryptography.X509Certificates.X509Chain chain = new System.Security.Cryptography.X509Certificates.X509Chain();
                        // Revocation is not checked while building, so a chain still comes back
                        // for certificates whose status cannot be fetched.
                        chain.ChainPolicy.RevocationMode = System.Security.Cryptography.X509Certificates.X509RevocationMode.NoCheck;
                        // Elements are copied whatever Build returns, so a partly built chain
                        // still yields the certificates X509Chain could link, starting with the
                        // signing certificate.
                        bool chainBuilt = chain.Build(certificate);

                        for (int i = 0; i < chain.ChainElements.Count; i++)
                        {
                            result.Add(chain.ChainElements[i].Certificate);
                        }

                        // ChainElements run from the signing certificate to the root, so dropping
                        // the last entry removes the root. Example: 3 elements become 2. A single
                        // self-signed certificate is kept because Count must exceed 1.
                        if (keepRoot == false && certificateIncludeOption == PdfX509CertificateIncludeOption.ExcludeRoot && result.Count > 1)
                        {
                            result.RemoveAt(result.Count - 1);
                        }

                        break;
                    }
            }

            // Any include option other than the three handled cases returns an empty list.
            return result;
        }

        internal void CopyCondition(PdfDigitalSignatureAllowedChanges allowedChanges)
        {
            // DocMDP transform parameters: P carries the allowed-changes value as a number, and V
            // is fixed at 1.2.
            PdfCosDictionary TransformParams = new PdfCosDictionary();
            TransformParams[PdfNames.Type] = PdfNames.TransformParams;
            TransformParams[PdfNames.P] = new PdfCosNumber((double)allowedChanges);
            TransformParams[PdfNames.V] = new PdfCosName("/1.2");

            PdfCosDictionaryContainer reference = new PdfCosDictionaryContainer();
            reference[PdfNames.Type] = PdfNames.SigRef;
            reference[PdfNames.TransformMethod] = PdfNames.DocMDP;
            reference[PdfNames.TransformParams] = TransformParams;
            // The digest name comes from the enum member name upper-cased. Example: Sha256 gives
            // /SHA256.
            reference[PdfNames.DigestMethod] = new PdfCosName("/" + digestAlgorithm.ToString().ToUpper());

            PdfCosArray referenceContainer = new PdfCosArray();
            referenceContainer.Add(reference);

            // Replaces any existing Reference entry with a one-element array holding this
            // reference.
            CopyStream[PdfNames.Reference] = referenceContainer;
        }

        internal void TestStream()
        {
            // Does nothing unless a handler is attached and a signing certificate is set.
            if (OnOcspInformationNeeded != null && certificate != null)
            {
                // keepRoot is true so the last non-root certificate still gets its issuer, which
                // is the root, as a partner.
                List<X509Certificate2> certificates = UpdateAspect(true);
                List<X509Certificate2> certificatePairs = new List<X509Certificate2>();

                // Builds (subject, issuer) pairs from consecutive entries. Example: a chain A, B,
                // C gives A-B and B-C, so two requests. A one-element list gives none, and the
                // handler is never called.
                for (int i = 0; i < certificates.Count - 1; i++)
                {
                    certificatePairs.Add(certificates[i]);
                    certificatePairs.Add(certificates[i + 1]);
                }

                byte[] ocspUrlExtension = null;

                // Only the signing certificate's extensions are searched, for the first one whose
                // OID equals the dotted value below. The URL found there is sent with every pair's
                // request.
                for (int i = 0; i < certificate.Extensions.Count; i++)
                {
                    X509Extension extension = certificate.Extensions[i];

                    if (extension.Oid.Value == "1.3.6.1.5.5.7.1.1")
                    {
                        ocspUrlExtension = extension.RawData;
                        break;
                    }
                }

                // Stays empty when no matching extension or URL is found; handlers then receive an
                // empty OcspUrl.
                string ocspUrl = "";

                if (ocspUrlExtension != null)
                {
                    List<Asn1Object> asn1Objects = BerReader.ParseObjects(ocspUrlExtension);

                    if (asn1Objects.Count > 0)
                    {
                        // The extension value must parse to a sequence at top level; anything else
                        // leaves the URL empty.
                        Asn1Sequence sequence = asn1Objects[0] as Asn1Sequence;

                        if (sequence != null)
                        {
                            for (int i = 0; i < sequence.PublishServer.Count; i++)
                            {
                                // The flag is reset for each access description, so a URL counts
                                // only when it follows a matching method identifier inside the
                                // same description.
                                bool isOcspAccessMethod = false;
                                Asn1Sequence accessMethodSequence = sequence.PublishServer[i] as Asn1Sequence;

                                for (int j = 0; j < accessMethodSequence.PublishServer.Count; j++)
                                {
                                    Asn1EncodedData encodedData = accessMethodSequence.PublishServer[j] as Asn1EncodedData;

                                    if (encodedData != null)
                                    {
                                        if (encodedData.Tag == Asn1Tag.ObjectIdentifier)
                                        {
                                            byte[] ocspByteOidBuffer = encodedData.QuoteResource();

                                            // The flag is set only when the identifier's content
                                            // bytes are exactly the eight bytes compared below.
                                            if (ocspByteOidBuffer.Length == 8)
                                            {
                                                if (ocspByteOidBuffer[0] == 43 && ocspByteOidBuffer[1] == 06 && ocspByteOidBuffer[2] == 1 && ocspByteOidBuffer[3] == 05 && ocspByteOidBuffer[4] == 05 && ocspByteOidBuffer[5] == 07 && ocspByteOidBuffer[6] == 48 && ocspByteOidBuffer[7] == 1)
                                                {
                                                    isOcspAccessMethod = true;
                                                }
                                            }
                                        }

                                        // Tag 134 is a context-specific primitive tag 6 entry. Its
                                        // content is read as UTF-8, and the first such entry after
                                        // a matching method ends the inner loop.
                                        if (encodedData.Tag == ((Asn1Tag)134) && isOcspAccessMethod)
                                        {
                                            byte[] ocspUrlBytes = encodedData.QuoteResource();
                                            ocspUrl = System.Text.Encoding.UTF8.GetString(ocspUrlBytes);
                                            break;
                                        }
                                    }

                                }

                                // Stops scanning further access descriptions once a URL has been
                                // found.
                                if (ocspUrl != "")
                                {
                                    break;
                                }
                            }
                        }
                    }
                }

                // Pairs are stored flat, so index i is the subject and i + 1 is its issuer.
                for (int i = 0; i < certificatePairs.Count; i += 2)
                {
                    Asn1Sequence request = DeployMenuItem(certificatePairs[i], certificatePairs[i + 1]);

                    PdfOcspEventData ocspEventData = new PdfOcspEventData(ocspUrl, request.SplitQueue());

                    // The handler runs synchronously for each pair and is expected to fill
                    // OcspResponse before returning.
                    OnOcspInformationNeeded(ocspEventData);

                    // A handler that leaves OcspResponse null adds nothing, and no reservation is
                    // made for that pair.
                    if (ocspEventData.OcspResponse != null)
                    {
                        ocspInformation.Add(ocspEventData.OcspResponse);
                    }
                }
            }
        }

        /// <summary>
        /// Builds nested sequences around one CertID-style sequence. The innermost sequence holds,
        /// in order: the hash algorithm identifier, the hash of the issuer's subject name, the hash
        /// of the issuer's public key and the subject's serial number.
        /// </summary>
        private Asn1Sequence DeployMenuItem(X509Certificate2 subjectCertificate, X509Certificate2 issuerCertificate)
        {
            Asn1Sequence result = new Asn1Sequence();

            Asn1Sequence outerSequence = new Asn1Sequence();
            result.PublishServer.Add(outerSequence);

            Asn1Sequence sequenceForIssuerNameHash = new Asn1Sequence();
            outerSequence.PublishServer.Add(sequenceForIssuerNameHash);

            Asn1Sequence algIdSequence = new Asn1Sequence();
            sequenceForIssuerNameHash.PublishServer.Add(algIdSequence);

            Asn1Sequence certIdSequence = new Asn1Sequence();
            algIdSequence.PublishServer.Add(certIdSequence);

            Asn1Sequence algorithmIdentifier = new Asn1Sequence();
            // The algorithm identifier pairs the OID for ocspDigestAlgorithm with an ASN.1 NULL
            // parameter.
            algorithmIdentifier.PublishServer.Add(new Asn1ObjectIdentifier(CmsSignatureBuilder.GetDigestAlgorithmOid(ocspDigestAlgorithm)));
            algorithmIdentifier.PublishServer.Add(new Asn1Null());

            certIdSequence.PublishServer.Add(algorithmIdentifier);

            // One hash object is reused for both digests. ComputeHash starts fresh on each call,
            // so the two hashes do not mix.
            using (HashAlgorithm hashAlgo = CmsSignatureBuilder.CreateHashAlgorithm(ocspDigestAlgorithm))
            {
                byte[] hash = hashAlgo.ComputeHash(issuerCertificate.SubjectName.RawData);

                certIdSequence.PublishServer.Add(new Asn1OctetString(hash));

                // Hashes the bytes returned by GetPublicKey for the issuer, not the issuer's whole
                // certificate.
                hash = hashAlgo.ComputeHash(issuerCertificate.GetPublicKey());

                certIdSequence.PublishServer.Add(new Asn1OctetString(hash));
            }

            // The serial comes from the subject certificate, while both hashes above come from the
            // issuer.
            certIdSequence.PublishServer.Add(new Asn1Integer(subjectCertificate.SerialNumber));

            return result;
        }

        internal void SplitSelection()
        {
            // Does nothing unless a CRL handler is attached and a signing certificate is set.
            if (OnCrlInformationNeeded != null && certificate != null)
            {
                // keepRoot is false, so the include option decides which certificates are checked.
                // Under EndCertOnly only the signing certificate's CRL URLs are requested.
                List<X509Certificate2> certificates = UpdateAspect(false);

                for (int m = 0; m < certificates.Count; m++)
                {
                    byte[] crdl = null;

                    for (int i = 0; i < certificates[m].Extensions.Count; i++)
                    {
                        X509Extension extension = certificates[m].Extensions[i];

                        // Takes the first extension of this certificate whose OID equals the
                        // dotted value below; certificates without it contribute no URLs.
                        if (extension.Oid.Value == "2.5.29.31")
                        {
                            crdl = extension.RawData;
                            break;
                        }
                    }

                    List<string> crdlUrls = new List<string>();

                    if (crdl != null)
                    {
                        List<Asn1Object> asn1Objects = BerReader.ParseObjects(crdl);

                        if (asn1Objects.Count > 0)
                        {
                            Asn1Sequence sequence = asn1Objects[0] as Asn1Sequence;

                            if (sequence != null)
                            {
                                for (int i = 0; i < sequence.PublishServer.Count; i++)
                                {
                                    Asn1Sequence DistributionPointsSequence = sequence.PublishServer[i] as Asn1Sequence;

                                    // Each distribution point's first element must be
                                    // context-specific, and so must the next level down. Points
                                    // whose first element has another form are skipped.
                                    if (DistributionPointsSequence != null && DistributionPointsSequence.PublishServer.Count > 0)
                                    {
                                        Asn1ContextSpecificSequence distributionPointNameSequence = DistributionPointsSequence.PublishServer[0] as Asn1ContextSpecificSequence;

                                        if (distributionPointNameSequence == null)
                                        {
                                            continue;
                                        }

                                        for (int j = 0; j < distributionPointNameSequence.PublishServer.Count; j++)
                                        {
                                            Asn1ContextSpecificSequence fullNameSequence = distributionPointNameSequence.PublishServer[j] as Asn1ContextSpecificSequence;

                                            if (fullNameSequence != null)
                                            {
                                                for (int k = 0; k < fullNameSequence.PublishServer.Count; k++)
                                                {
                                                    Asn1EncodedData encodedData = fullNameSequence.PublishServer[k] as Asn1EncodedData;

                                                    if (encodedData != null)
                                                    {
                                                        if (encodedData.Value.Length > 0)
                                                        {
                                                            // Matches on the first raw byte, 134, of each entry;
                                                            // only those entries are read as UTF-8 URLs.
                                                            if (encodedData.Value[0] == 134) // ContextSpecificPrimitive 6
                                                            {
                                                                byte[] crdlUrlBytes = encodedData.QuoteResource();
                                                                crdlUrls.Add(System.Text.Encoding.UTF8.GetString(crdlUrlBytes));
                                                            }
                                                        }
                                                    }
                                                }
                                            }

                                        }
                                    }
                                }
                            }
                        }
                    }


                    // The handler fires once per URL found, in order. URLs repeated across
                    // certificates are requested again, and each non-null response is appended.
                    for (int i = 0; i < crdlUrls.Count; i++)
                    {
                        PdfCrlEventData crlEventData = new PdfCrlEventData(crdlUrls[i]);

                        OnCrlInformationNeeded(crlEventData);

                        if (crlEventData.CrlResponse != null)
                        {
                            crlInformation.Add(crlEventData.CrlResponse);
                        }

                    }
                }
            }
        }
    }
}
