namespace Mivoza.Pdf.Annotations
{
    /// <summary>
    ///   Describes standard rubber stamp names.
    /// </summary>
    public class PdfRubberStampAnnotationName
    {
        /// <summary>
        ///   Approved.
        /// </summary>
        public const string Approved = "Approved";

        /// <summary>
        ///   As is.
        /// </summary>
        public const string AsIs = "AsIs";

        /// <summary>
        ///   Confidential.
        /// </summary>
        public const string Confidential = "Confidential";

        /// <summary>
        ///   Departmental.
        /// </summary>
        public const string Departmental = "Departmental";

        /// <summary>
        ///   Draft.
        /// </summary>
        public const string Draft = "Draft";

        /// <summary>
        ///   Experimental.
        /// </summary>
        public const string Experimental = "Experimental";

        /// <summary>
        ///   Expired.
        /// </summary>
        public const string Expired = "Expired";

        /// <summary>
        ///   Final.
        /// </summary>
        public const string Final = "Final";

        /// <summary>
        ///   For comment.
        /// </summary>
        public const string ForComment = "ForComment";

        /// <summary>
        ///   For public release.
        /// </summary>
        public const string ForPublicRelease = "ForPublicRelease";

        /// <summary>
        ///   Not approved.
        /// </summary>
        public const string NotApproved = "NotApproved";

        /// <summary>
        ///   Not for public release.
        /// </summary>
        public const string NotForPublicRelease = "NotForPublicRelease";

        /// <summary>
        ///   Sold.
        /// </summary>
        public const string Sold = "Sold";

        /// <summary>
        ///   Top secret.
        /// </summary>
        public const string TopSecret = "TopSecret";

        /// <summary>
        /// The private constructor means this type only serves as a holder for the name constants
        /// and the check below.
        /// </summary>
        private PdfRubberStampAnnotationName ( )
        {
        }

        /// <summary>
        /// Returns true only for an exact, case-sensitive match with one of the listed names. Null
        /// and unknown names return false.
        /// </summary>
        internal static bool RebuildControl(string stampName)
        {
            bool standarName = false;
            // A switch on a null string matches no case, so a null name counts as not standard.
            switch (stampName)
            {
                case Approved:
                case AsIs:
                case Confidential:
                case Departmental:
                case Draft:
                case Experimental:
                case Expired:
                case Final:
                case ForComment:
                case ForPublicRelease:
                case NotApproved:
                case NotForPublicRelease:
                case Sold:
                case TopSecret:
                    standarName = true;
                    break;
            }
            return standarName;
        }
    } // Class PdfRubberStampAnnotationName

}
