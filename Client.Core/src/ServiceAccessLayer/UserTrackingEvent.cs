namespace Client.Core.ServiceAccessLayer
{
    /// <summary>
    /// The types for User Tracking events. These will be sent to Intercom as events on the user's account
    /// to help in measuring user activity.
    ///
    /// Important: This enum should be named per Intercom standards for event naming
    /// and should avoid periods at the end of each enum value.
    /// </summary>
    public enum UserTrackingEvent
    {
        /// <summary>
        /// New members must keep Intercom naming rules and must not end in a period.
        /// </summary>
        PdfSaved,
        FormCompleted,
        FormReopened,
        FormTransferred,
        FormCopied,
        NewFormStarted,
        EmailSent,
        AccountCreated,
        FormOwnershipTransfered,
        FileAttachmentFieldOpened,
        FileAttachmentUploaded,
        AttachmentRemoved,
        AttachmentAccessed,
        MaxFileSizeExceeded,
        MaxFileCountExceeded,
        FileTypeNotAllowed,
        ESignSignatureSaved,
        ESignInitialsSaved,
        ESignFieldFilled,
        ESignFieldCleared,
        MobileTourFormSkipped,
        MobileTourRelaunched,
        MobileTourEmptyStateClicked,
        AudioFieldOpened,
        /// <summary>
        /// Member names are sent as event names, so renaming one breaks continuity with earlier
        /// events.
        /// </summary>
        AudioFieldCaptured,
    }
}
