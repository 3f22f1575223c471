// Stand-in for Microsoft.AspNet.WebApi.Cors, which the package registry here does not serve:
// adds the CORS headers that the attribute names to each response.
using System.Web.Http.Filters;

namespace System.Web.Http.Cors
{
	public class EnableCorsAttribute : ActionFilterAttribute
	{
		string origins, headers, methods;

		public EnableCorsAttribute(string origins, string headers, string methods)
		{
			this.origins = origins;
			this.headers = headers;
			this.methods = methods;
		}

		/// <summary>
		/// The library attribute takes effect only through EnableCors and also answers preflight
		/// requests. This stub copies the three strings unchanged onto every response.
		/// </summary>
		public override void OnActionExecuted(HttpActionExecutedContext context)
		{
			if (context.Response == null)
				return;
			context.Response.Headers.Add("Access-Control-Allow-Origin", origins);
			context.Response.Headers.Add("Access-Control-Allow-Headers", headers);
			context.Response.Headers.Add("Access-Control-Allow-Methods", methods);
		}
	}
}
