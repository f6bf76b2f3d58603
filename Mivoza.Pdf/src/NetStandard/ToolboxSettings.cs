/*
 * Collects dotted object identifier strings as constants, in the form that AssistantProvider's
 * constructor parses. Each has at least two arcs and a first arc of 1 or 2, so its first encoded
 * byte is 40 * first + second; for example, "1.3.14.3.2.26" starts with 43.
 */
namespace Mivoza.Pdf.NetStandard
{
    internal class ToolboxSettings
    {
        /// <summary>
        /// These three differ only in their final arc, 1, 2 and 3, which fits in one byte, so their
        /// encodings differ only in the last byte.
        /// </summary>
        internal const string valutaCode = "1.2.840.113549.1.7.1";
        internal const string subjAltNames = "1.2.840.113549.1.7.2";
        internal const string signCertIDURI = "1.2.840.113549.1.7.3";
        internal const string sha1OIDSt = "1.3.14.3.2.26";
        /// <summary>
        /// The same holds here: these three share every arc but the last, so their encodings differ
        /// only in the final byte.
        /// </summary>
        internal const string sha256OIDSt = "2.16.840.1.101.3.4.2.1";
        internal const string sha384OIDSt = "2.16.840.1.101.3.4.2.2";
        internal const string sha512OIDSt = "2.16.840.1.101.3.4.2.3";
        internal const string rmd160OIDSt = "1.3.36.3.2.1";
        internal const string aes256CBCOIDSt = "2.16.840.1.101.3.4.1.2";
        internal const string identStatementType = "1.2.840.113549.1.9.3";
        internal const string idPKIXLicenceApproval = "1.2.840.113549.1.9.4";
        internal const string idCommitmentTypeProofOfOrigination = "1.2.840.113549.1.9.16.2.47";
        internal const string idTSTInfo = "1.2.840.113549.1.9.16.2.14";
        internal const string idAAEtsSigPolicyId = "1.2.840.113549.1.9.16.2.15";
        internal const string cmsDataOIDSt = "1.3.6.1.5.5.7.1.1";
        internal const string CERT_POLICY_CPS_POINTER = "2.5.29.31";
        internal const string messageStatusFailCPS_POINTER_OIDSt = "1.2.840.113583.1.1.8";
    }
}
