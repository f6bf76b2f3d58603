/*
 * Defines a fixed set of authorization errors about templates and forms, each an ErrorCode whose
 * Code matches its field name. Most messages are built from two shared format strings, filled in
 * once when the static fields are initialized.
 */
namespace DrabeRia.Common.Utilities
{
    public static class ErrorCodes
    {
        /// <summary>
        /// The {0} slot takes a verb; ModifyNotOwner fills it with "modify", giving "User does not
        /// own form - cannot modify."
        /// </summary>
        private const string _notOwnerText = "User does not own form - cannot {0}.";
        /// <summary>
        /// Filled with a verb phrase, so CompletePermission reads "User does not have permissions
        /// to complete forms."
        /// </summary>
        private const string _permissionText = "User does not have permissions to {0}.";
        
        /// <summary>
        /// This method has the same name as the type, but `new ErrorCode` inside its body still
        /// creates the class. The field initializers below use it as a short factory.
        /// </summary>
        private static ErrorCode ErrorCode(string code, string message)
        {
            return new ErrorCode
            {
                Code = code,
                Message = message
            };
        }

        /// <summary>
        /// Every field is one shared instance with public setters, so any change to its Code or
        /// Message is seen by every reader.
        /// </summary>
        public static readonly ErrorCode TemplateAccess = ErrorCode("TemplateAccess", "User does not have permissions to access template.");
        public static readonly ErrorCode FormAccess = ErrorCode("FormAccess", "User does not have permissions to access form.");
        public static readonly ErrorCode ModifyNotOwner = ErrorCode("ModifyNotOwner", string.Format(_notOwnerText, "modify"));
        public static readonly ErrorCode CompleteNotOwner = ErrorCode("CompleteNotOwner", string.Format(_notOwnerText, "complete"));
        public static readonly ErrorCode ReopenNotOwner = ErrorCode("ReopenNotOwner", string.Format(_notOwnerText, "reopen"));
        public static readonly ErrorCode TransferNotOwner = ErrorCode("TransferNotOwner", string.Format(_notOwnerText, "transfer"));
        public static readonly ErrorCode CompletePermission = ErrorCode("CompletePermission", string.Format(_permissionText, "complete forms"));
        public static readonly ErrorCode ReopenPermission = ErrorCode("ReopenPermission", string.Format(_permissionText, "reopen forms"));
        public static readonly ErrorCode TransferPermission = ErrorCode("TransferPermission", string.Format(_permissionText, "transfer forms"));
        public static readonly ErrorCode RenamePermission = ErrorCode("RenamePermission", string.Format(_permissionText, "rename forms"));
        public static readonly ErrorCode DeletePermission = ErrorCode("DeletePermission", string.Format(_permissionText, "delete forms"));
        public static readonly ErrorCode TagPermission = ErrorCode("TagPermission", string.Format(_permissionText, "modify form tags"));
    }


}
