namespace Mobile.Core.Data.Dtos
{
    /// <summary>
    /// Error body of a failed call, e.g. device_not_found or full_sync_required.
    /// </summary>
    public class ErrorContentDto
    {
        public string ErrorCode { get; set; }
    }
}
