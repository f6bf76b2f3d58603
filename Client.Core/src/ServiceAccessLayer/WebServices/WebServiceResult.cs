namespace Client.Core.ServiceAccessLayer.WebServices
{
    /// <summary>
    /// Represents the result of a web service call
    /// </summary>
    public class WebServiceResult
    {
        /// <summary>
        /// Derived from Result, so changing Result after construction changes Success too.
        /// </summary>
        public bool Success { get { return Result == WSResult.Success; } }

        /// <summary>
        /// indicates the result of the call
        /// </summary>
        public WSResult Result { get; set; }

        /// <summary>
        /// error message that describes what made the call fail
        /// </summary>
        public string ErrorMessage { get; private set; }


        /// <summary>
        /// the detail of the error
        /// </summary>
        public string ErrorDetails { get; private set; }

        /// <summary>
        /// the message returned if it was a success
        /// </summary>
        public string SuccessMessage { get; private set; }

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="result"></param>
        /// <param name="errorMessage"></param>
        /// <param name="errorDetails"></param>
        public WebServiceResult(WSResult result = WSResult.Success, string errorMessage = "", string errorDetails = "", string successMessage = "")
		{
            Result = result;
            ErrorMessage = errorMessage;           
            SuccessMessage = successMessage;
            ErrorDetails = errorDetails;            
        }

        /// <summary>
        /// Builds a new instance on every read, so callers can change its Result without affecting
        /// others.
        /// </summary>
        public static WebServiceResult SuccessResult
        {
            get
            {
                // Empty strings rather than null, matching the constructor defaults so the message
                // properties are never null here.
                return new WebServiceResult(WSResult.Success, "", "", "");
            }
        }

    }
}
