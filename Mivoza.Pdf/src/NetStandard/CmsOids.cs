using System;

namespace Mivoza.Pdf.NetStandard
{
	/// <summary>
	/// Object identifier strings for signature content types, digest and cipher algorithms, signed
	/// attributes and certificate extensions.
	/// </summary>
	internal class CmsOids
    {

        //PKCS #7 data
        internal const String Data = "1.2.840.113549.1.7.1";

        //PKCS #7 signed data
        internal const String SignedData = "1.2.840.113549.1.7.2";

        //PKCS #7 enveloped data
        internal const String EnvelopedData = "1.2.840.113549.1.7.3";


        //sha1
        internal const String Sha1 = "1.3.14.3.2.26";

        //sha256
        internal const String Sha256 = "2.16.840.1.101.3.4.2.1";

        //sha384
        internal const String Sha384 = "2.16.840.1.101.3.4.2.2";

        //sha512
        internal const String Sha512 = "2.16.840.1.101.3.4.2.3";

        //ripemd 160
        internal const String RipeMd160 = "1.3.36.3.2.1";


        //aes-128-cbc
        internal const String Aes128Cbc = "2.16.840.1.101.3.4.1.2";


        //Content-type
        internal const String ContentType = "1.2.840.113549.1.9.3";

        //Message-Digest
        internal const String MessageDigest = "1.2.840.113549.1.9.4";

        //id-aa-signingCertificateV2
        internal const String SigningCertificateV2 = "1.2.840.113549.1.9.16.2.47";

        //id-aa-timeStampToken
        internal const String TimeStampToken = "1.2.840.113549.1.9.16.2.14";

        //id-aa-ets-sigPolicyId
        internal const String SignaturePolicyId = "1.2.840.113549.1.9.16.2.15";

        //id-pe-authorityInfoAccess
        internal const String AuthorityInfoAccess = "1.3.6.1.5.5.7.1.1";

        //CRL distribution points
        internal const String CrlDistributionPoints = "2.5.29.31";

        //Adobe revocation information archival
        internal const String RevocationInfoArchival = "1.2.840.113583.1.1.8";

    }
}
