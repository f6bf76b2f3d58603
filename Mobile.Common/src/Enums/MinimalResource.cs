/*
 * Chooses what a minimal download covers, as passed to ISyncService.DownloadMinimalResources.
 */
namespace Mobile.Common.Enums
{
    public enum MinimalResource
    {
        TemplateService,
        AccountService,
        DataSourceService
    }
}
