/*
 * Lists service names as string constants, each value spelled the same as its identifier. Code
 * that refers to these constants instead of repeating the literals picks up any change to a value
 * here. No other code in this document reads them.
 */
namespace DrabeRia.Common.Utilities
{
    /// <summary>
    /// The values are plain strings, so comparisons against them are case-sensitive unless the
    /// caller picks another comparison.
    /// </summary>
    public static class ServiceNames
    {
        public const string AccountService = "AccountService";
        public const string AnalyticsService = "AnalyticsService";
        public const string Api = "Api";
        public const string ApplicationService = "ApplicationService";
        public const string AuthService = "AuthService";
        public const string BillingService = "BillingService";
        public const string DataSourceBlobService = "DataSourceBlobService";
        public const string DataSourceService = "DataSourceService";
        public const string DeviceService = "DeviceService";
        public const string EmailService = "EmailService";
        public const string FileService = "FileService";
        public const string FileScanService = "FileScanService";
        public const string IntegrationHub = "IntegrationHub";
        public const string NotificationService = "NotificationService";
        public const string PdfService = "PdfService";
        public const string PublicFormsService = "PublicFormsService";
        public const string SchedulerService = "SchedulerService";
        public const string SyncService = "SyncService";
        public const string TemplateService = "TemplateService";
        public const string WebhookService = "WebhookService";
        public const string WorkflowService = "WorkflowService";
        public const string UnitTestService = "UnitTestService";
        public const string IntegrationTestService = "IntegrationTestService";
    }
}
