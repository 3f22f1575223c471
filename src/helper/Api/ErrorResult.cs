/*
 * An action result that returns a list of errors as a 400 Bad Request body, formatted by the
 * request's configured JSON formatter. The single-error constructor wraps the error into a
 * one-item list.
 */
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;

namespace global.helper.Api
{
	public class ErrorResult : IHttpActionResult
	{
		public class Error
		{
			public string token;
			public int number;
			public string type;
			public string origin;
			public string message;
		}

		List<Error> errors;
		HttpRequestMessage request;

		public ErrorResult(List<Error> errors, HttpRequestMessage request)
		{
			this.errors = errors;
			this.request = request;
		}

		public ErrorResult(Error error, HttpRequestMessage request) : this(new List<Error>() { error }, request)
		{
		}

		public Task<HttpResponseMessage> ExecuteAsync(CancellationToken cancellationToken)
		{
			return Task.FromResult(request.CreateResponse(HttpStatusCode.BadRequest, errors, request.GetConfiguration().Formatters.JsonFormatter));
		}
	}
}
