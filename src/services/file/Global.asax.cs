/*
 * Starts the Web API app with routes taken only from route attributes.
 */
using System.Web;
using System.Web.Http;

namespace services.mvc.file
{
	public class WebApiApplication : HttpApplication
	{
		protected void Application_Start()
		{
			GlobalConfiguration.Configure(config => config.MapHttpAttributeRoutes());
		}
	}
}
