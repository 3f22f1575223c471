/*
 * A Web API filter that gzip-compresses a response body after the action runs. It replaces the
 * content with the compressed bytes and keeps the original content headers.
 */
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Web.Http.Filters;

namespace global.helper.Api
{
	public class CompressApiAttribute : ActionFilterAttribute
	{
		public override void OnActionExecuted(HttpActionExecutedContext context)
		{
			var response = context.Response;
			// Accept-Encoding entries with no quality also count, since a null Quality is not 0.
			if (response == null || response.Content == null || !context.Request.Headers.AcceptEncoding.Any(x => x.Value == "gzip" && x.Quality != 0))
				return;
			var bytes = response.Content.ReadAsByteArrayAsync().Result;
			var output = new MemoryStream();
			using (var gzip = new GZipStream(output, CompressionMode.Compress))
			{
				gzip.Write(bytes, 0, bytes.Length);
			}
			var compressed = output.ToArray();
			var content = new ByteArrayContent(compressed);
			foreach (var header in response.Content.Headers)
			{
				content.Headers.TryAddWithoutValidation(header.Key, header.Value);
			}
			// The copied headers are overridden: length becomes the compressed size, and gzip is
			// added to the encoding.
			content.Headers.ContentLength = compressed.Length;
			content.Headers.ContentEncoding.Add("gzip");
			response.Content = content;
		}
	}
}
