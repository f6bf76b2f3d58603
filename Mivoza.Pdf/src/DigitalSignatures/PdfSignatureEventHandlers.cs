namespace Mivoza.Pdf.DigitalSignatures
{
    /// <summary>
    /// Called while signing to get the OCSP response for the request in the event data.
    /// </summary>
    public delegate void OcspInformationNeeded(PdfOcspEventData eventData);

    /// <summary>
    /// Called while signing to get the CRL from the URL in the event data.
    /// </summary>
    public delegate void CrlInformationNeeded(PdfCrlEventData eventData);

    /// <summary>
    /// Called while signing to get the time stamp response for the request in the event data.
    /// </summary>
    public delegate void SignatureTimestampNeeded(PdfTimeStampEventData eventData);
}
