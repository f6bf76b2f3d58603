namespace Mobile.Core.Data
{
    /// <summary>
    /// How much of a template the device keeps: from Download its pages and fields, from Sync also
    /// its files.
    /// </summary>
    public static class ApplicationSyncLevel
    {
        public const int Download = 2;
        public const int Sync = 3;
    }
}
