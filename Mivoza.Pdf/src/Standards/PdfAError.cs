namespace Mivoza.Pdf.Standards
{
    /// <summary>
    /// Portable Document Format ISO 19005 errors.
    /// </summary>
    public enum PdfAError
    {
        /// <summary>
        /// This is not a valid PDF/A document.
        /// </summary>
        /// <remarks>
        /// This error occurs when the opened stream does not match the expected format.
        /// </remarks>
        InvalidPdfADocument,

        /// <summary>
        /// Document attachments are not allowed.
        /// </summary>
        /// <remarks>
        /// Attachments are allowed in part 3.
        /// </remarks>
        DocumentAttachmentsAreNotAllowed,

        /// <summary>
        /// Optional content is not allowed.
        /// </summary>
        /// <remarks>
        /// The document catalog dictionary shall not include an OCProperties key.
        /// </remarks>
        OptionalContentIsNotAllowed,

        /// <summary>
        /// Additional actions are not allowed in document dictionary.
        /// </summary>
        DocumentAdditionalActionsAreNotAllowed,

        /// <summary>
        /// Document specifies prohibited open action.
        /// </summary>
        DocumentOpenActionTypeIsNotAllowed,

        /// <summary>
        /// Document metadata is missing.
        /// </summary>
        /// <remarks>
        /// The document catalog dictionary level metadata shall be present.
        /// </remarks>
        DocumentMetadataIsMissing,

        /// <summary>
        /// Prohibited NeedAppearances key in AcroForm dictionary.
        /// </summary>
        DocumentAcroFormNeedAppearancesKeyIsNotAllowed,

        /// <summary>
        /// Document specifies prohibited action in widget annotation.
        /// </summary>
        FieldWidgetActionIsNotAllowed,

        /// <summary>
        /// Document specifies prohibited additional actions in widget annotation.
        /// </summary>
        FieldWidgetAdditionalActionsAreNotAllowed,

        /// <summary>
        /// Widget annotations shall contain an appearance stream.
        /// </summary>
        FieldWidgetAppearanceIsMissing,

        /// <summary>
        /// Document specifies prohibited additional actions in interactive form field.
        /// </summary>
        FieldAdditionalActionsAreNotAllowed,

        /// <summary>
        /// Document specifies prohibited annotation type.
        /// </summary>
        AnnotationTypeIsNotAllowed,

        /// <summary>
        /// Document specifies prohibited additional actions in annotation.
        /// </summary>
        AnnotationAdditionalActionsAreNotAllowed,

        /// <summary>
        /// The annotation shall not be rendered with uncertain opacity.
        /// </summary>
        AnnotationOpacityIsNotAllowed,

        /// <summary>
        /// The annotation missing F (flags) key value.
        /// </summary>
        AnnotationFKeyIsMissing,

        /// <summary>
        /// Annotation is not visible.
        /// </summary>
        AnnotationIsNotVisible,

        /// <summary>
        /// The annotation is hidden.
        /// </summary>
        AnnotationIsHidden,

        /// <summary>
        /// The annotation is noy printable.
        /// </summary>
        AnnotationIsNotPrintable,

        /// <summary>
        /// Text annotation can be zoomed.
        /// </summary>
        TextAnnotationCanBeZoomed,

        /// <summary>
        /// Text annotation can be rotated.
        /// </summary>
        TextAnnotationCanBeRotated,

        /// <summary>
        /// Annotation colors shall be specified using DeviceRGB or ICCBased.
        /// </summary>
        AnnotationColorIsNotRgb,

        /// <summary>
        /// Annotation interior colors shall be specified using DeviceRGB or ICCBased.
        /// </summary>
        AnnotationInteriorColorIsNotRgb,

        /// <summary>
        /// Widget annotations shall contain a normal appearance stream.
        /// </summary>
        AnnotationNormalAppearanceIsMissing,

        /// <summary>
        /// Document contains prohibited annotation appearance.
        /// </summary>
        AnnotationAppearancesAreNotAllowed,

        /// <summary>
        /// Annotation appearance is invalid.
        /// </summary>
        AnnotationAppearanceIsInvalid,

        /// <summary>
        /// Document specifies prohibited annotation action.
        /// </summary>
        AnnotationActionTypeIsNotAllowed,

        /// <summary>
        /// Document contains prohibited external object with SMask key.
        /// </summary>
        XObjectSoftMaskIsNotAllowed,

        /// <summary>
        /// Document contains prohibited transparency external object group.
        /// </summary>
        XObjectTransparencyGroupIsNotAllowed,

        /// <summary>
        /// Document contains prohibited graphical state SM key.
        /// </summary>
        ExtendedGraphicStateSoftMaskIsNotAllowed,

        /// <summary>
        /// Document contains prohibited graphical state BM key.
        /// </summary>
        ExtendedGraphicStateBlendModeIsNotAllowed,

        /// <summary>
        /// Document contains prohibited graphical state CA or "ca" key.
        /// </summary>
        ExtendedGraphicStateAlphaChannelIsNotAllowed,

        /// <summary>
        /// Document contains prohibited graphical state TR key.
        /// </summary>
        ExtendedGraphicStateTRKeyIsNotAllowed,

        /// <summary>
        /// Document contains prohibited graphical state TR2 key.
        /// </summary>
        ExtendedGraphicStateTR2KeyIsNotAllowed,

        /// <summary>
        /// Document contains prohibited graphical state RI key.
        /// </summary>
        ExtendedGraphicStateRenderingIntentIsNotAllowed,

        /// <summary>
        /// Document contains prohibited image Alternates key.
        /// </summary>
        ImageAlternatesKeyIsNotAllowed,

        /// <summary>
        /// Document contains prohibited image OPI key.
        /// </summary>
        ImageOPIKeyIsNotAllowed,

        /// <summary>
        /// Document contains prohibited image Interpolate key.
        /// </summary>
        ImageInterpolateKeyIsNotAllowed,

        /// <summary>
        /// Document contains prohibited image Intent key.
        /// </summary>
        ImageRenderingIntentIsNotAllowed,

        /// <summary>
        /// Document contains prohibited external object OPI key.
        /// </summary>
        XObjectOPIKeyIsNotAllowed,

        /// <summary>
        /// Document contains prohibited external object Subtype2 key.
        /// </summary>
        XObjectSubtype2KeyIsNotAllowed,

        /// <summary>
        /// Document contains prohibited external object PS key.
        /// </summary>
        XObjectPSKeyIsNotAllowed,

        /// <summary>
        /// Document contains prohibited external object Ref key.
        /// </summary>
        XObjectRefKeyIsNotAllowed,

        /// <summary>
        /// PostScript XObjects are not allowed.
        /// </summary>
        PostScriptFormXObjectIsNotAllowed,

        /// <summary>
        /// Standard Type 1 fonts are not allowed.
        /// </summary>
        StandardPdfFontIsNotAllowed,

        /// <summary>
        /// All fonts used for rendering shall be embedded.
        /// </summary>
        Type1FontIsNotEmbedded,

        /// <summary>
        /// All fonts used for rendering shall be embedded.
        /// </summary>
        TrueTypeFontIsNotEmbedded,

        /// <summary>
        /// All fonts used for rendering shall be embedded.
        /// </summary>
        Type0FontIsNotEmbedded,

        /// <summary>
        /// DeviceRGB and DeviceCMYK cannot be used in the same file.
        /// </summary>
        RgbCmykMixIsNotAllowed,

        /// <summary>
        /// OutputIntents profile does not match for document color space.
        /// </summary>
        RgbOutputProfileDoesNotMatchDocumentContent,

        /// <summary>
        /// OutputIntents profile does not match for document color space.
        /// </summary>
        CmykOutputProfileDoesNotMatchDocumentContent,
    }
}
