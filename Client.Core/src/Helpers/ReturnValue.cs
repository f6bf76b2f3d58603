namespace Client.Core.Helpers
{
    /// <summary>
    /// A status together with an optional value that comes with it.
    /// </summary>
    public class ReturnValue<TStatus, TExtra>
    {
        public ReturnValue(TStatus returnStatus)
        {
            ReturnStatus = returnStatus;
        }

        public ReturnValue(TStatus returnStatus, TExtra extraInformation)
        {
            ReturnStatus = returnStatus;
            ExtraInformation = extraInformation;
        }

        public TStatus ReturnStatus { get; set; }

        public TExtra ExtraInformation { get; set; }
    }
}
