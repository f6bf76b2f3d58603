/*
 * Wraps the outcome of a configuration download as a web service result, passing the login-failed
 * text as the base message and keeping the downloaded configuration with it.
 */
using Client.Core.BusinessLayer;
using Client.Core.ServiceAccessLayer.WebServices;

namespace Client.Core.ServiceAccessLayer
{
	public class ConfigurationDownloadResult : WebServiceResult
	{
		public ConfigurationDownloadResult (WSResult status, MobileAppConfiguration configuration, string errorDetails = null) : base (status, JargonManager.LOGIN_FAILED, errorDetails, "")
		{
			Configuration = configuration;
		}

		public MobileAppConfiguration Configuration { get; set; }
	}
}
