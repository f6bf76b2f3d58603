using System;
using System.Collections.Generic;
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
    public class PdfCmsDigitalSignature : PdfDigitalSignature
    {
        /// <summary>
        /// Null means the chain is built from the system store.
        /// </summary>
        private X509Certificate2[] chain = null;

        /// <summary>
        /// Event which inticates that signature hash value is required and
        /// is called during last PDF document save.
        /// </summary>
        public ComputeSignature OnComputeSignature;

        /// <summary>
        /// Creates new instance of PdfCmsDigitalSignature class.
        /// </summary>
        public PdfCmsDigitalSignature()
        {
        }



        /// <summary>
        /// Gets or sets certificate chain use this property to build chain
        /// if it cannot be built
        /// automatically or there is not internet connection and so on.
        /// </summary>
        public X509Certificate2[] CertificateChain
        {
            get
            {
                return chain;
            }
            set
            {
                chain = value;

                // Every element is checked, so no null certificate is ever embedded.
                if (chain != null)
                {
                    for (int i = 0; i < chain.Length; i++)
                    {
                        if (chain[i] == null)
                        {
                            throw new ArgumentNullException("CertificateChain cannot contain null elements.");
                        }
                    }
                }

                // An empty array is treated the same as null, so the chain is built automatically.
                if (chain != null && chain.Length == 0)
                {
                    chain = null;
                }

            }
        }

        /// <summary>
        /// When a chain is supplied it follows the signing certificate exactly as given. keepRoot
        /// and CertificateIncludeOption have no effect on it.
        /// </summary>
        internal override List<X509Certificate2> UpdateAspect(bool keepRoot)
        {
            List<X509Certificate2> result = new List<X509Certificate2>();

            if (chain == null)
            {
                return base.UpdateAspect(keepRoot);
            }

            result.Add(certificate);

            for (int i = 0; i < chain.Length; i++)
            {
                result.Add(chain[i]);
            }

            return result;
        }

        internal override byte[] BuildBuilder(ByteRangeStream source)
        {
            // The hash computer reads this signature's settings and handlers, including
            // OnComputeSignature, to produce the Contents bytes.
            CmsSignatureBuilder hashComputer = new CmsSignatureBuilder(source);
            hashComputer.SetSignature(this);

            return hashComputer.ComputeSignedData();
        }
    }
}
