/*
 * Exposes HTTP endpoints for storing uploaded files, returning stored files inline or as
 * attachments, generating Excel and template workbooks, building PDFs from query results, and
 * queueing print jobs. Uploads copy each posted file into a byte array and pass it to
 * ServiceFiles.Upload along with a connection name and a table name. Downloads fetch a record from
 * ServiceFiles and set the response headers from the file name's extension. The two PDF actions
 * share one pattern: they deserialize a DocumentoDynamicConfig, run each of its queries through
 * ClientRequest into a dictionary keyed by query name, and hand that dictionary to ServiceFormats.
 * SendPrinter inserts a print-queue row through SetDataToPrinterService, retrying up to three
 * times.
 */
using global.helper;
using global.helper.Api;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Web;
using System.Web.Http;
using System.Web.Http.Cors;
using domain.client.Helper;
using domain.files;
using DocumentoDynamicConfig = domain.client.Helper.ClientRequest.Petition.DocumentoDynamicConfig;
using ItemPetition = domain.client.Helper.ClientRequest.Petition.ItemPetition;

namespace services.mvc.file.Controllers
{
	/// <summary>
	/// Every action reads the current request through HttpContext.Current or Request and keeps no
	/// state in the controller between calls.
	/// </summary>
	[EnableCors(origins: "*", headers: "*", methods: "*")]
	[CompressApi]
	public class ServiceController : ApiController
	{
		[System.Web.Http.Route("v1/Service")]
		[System.Web.Http.Route("api/Service")]
		public IHttpActionResult Get()
		{
			// Returns the same fixed DataResult whatever the request holds.
			return Json(new domain.files.DataResult<String>("error"));
		}

		[System.Web.Http.Route("v1/Service/Upload/{id?}")]
		[System.Web.Http.Route("api/Service/Upload/{id?}")]
		[System.Web.Http.HttpPost()]
		public IHttpActionResult Upload1(String id = null)
		{
			// Failures are gathered per file, so one bad file does not stop the rest of the loop
			// from being processed.
			List<ErrorResult.Error> errors = new List<ErrorResult.Error>();
			// Only the outcome of the last uploaded file is returned. If the request has no files,
			// the loop does not run and an empty FileResult is returned with 200.
			domain.files.FileResult result = new domain.files.FileResult();
			// Iterating Request.Files yields the form field keys, and each key is then used to
			// look up the posted file.
			foreach (string file in HttpContext.Current.Request.Files)
			{
				try
				{
					var hpf = HttpContext.Current.Request.Files[file];
					Stream fileData = hpf.InputStream;
					String typeDataBase = "&";
					byte[] buffer;
					// The whole upload is buffered in memory because ServiceFiles.Upload takes a
					// byte array rather than a stream.
					using (MemoryStream ms = new MemoryStream())
					{
						fileData.CopyTo(ms);
						buffer = ms.ToArray();
					}
					// id is a mode switch, not a record key. "Log" writes one log line per file,
					// and "Temporal" passes "*" instead of "&" as the database type argument. Any
					// other value behaves the same as null.
					if (id != null) {
						if(id == "Log")
							Utils.WriteLogToFile(string.Format("Conexion entrante {0}.", DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss tt")), "");
						if (id == "Temporal") {
							typeDataBase = "*";
						}
					}
					// The connection name and table name are fixed here. Upload2 lets the caller
					// choose them.
					result = domain.files.ServiceFiles.Upload(buffer, hpf.FileName, Request.RequestUri.AbsoluteUri, null, "Sin-Asignar", false, typeDataBase, "SRVSQL_FILE", "W_ARCHIVO");
				}
				catch (Exception ex)
				{
					errors.Add(new ErrorResult.Error() { message = ex.Message });
				}
			}
			// If even one file failed, the response is an ErrorResult. A result from any file that
			// succeeded is dropped.
			if (errors.Count > 0)
			{
				return new ErrorResult(errors, Request);
			}
			else
			{
				return Ok(result);
			}
		}

		[System.Web.Http.Route("v1/Service/Upload2/{destino?}/{table?}/{temporal?}/{log?}")]
		[System.Web.Http.Route("Api/Service/Upload2/{destino?}/{table?}/{temporal?}/{log?}")]
		[System.Web.Http.HttpPost]
		public IHttpActionResult Upload2(string destino = "Files", string table = "App", string temporal = "N", string log = "N") {
			List<ErrorResult.Error> errors = new List<ErrorResult.Error>();
			domain.files.FileResult result = new domain.files.FileResult();
			foreach (string file in HttpContext.Current.Request.Files)
			{
				try
				{
					var hpf = HttpContext.Current.Request.Files[file];
					Stream fileData = hpf.InputStream;
					String typeDataBase = "&";
					byte[] buffer;
					using (MemoryStream ms = new MemoryStream())
					{
						fileData.CopyTo(ms);
						buffer = ms.ToArray();
					}
					// Aliases are rewritten in place, but the loop still works for many files. For
					// example, on the first file "Files" becomes "SRVSQL_FILE", which matches
					// neither alias on later files, so it passes through unchanged. Any value that
					// is not an alias is also passed through unchanged.
					if (destino != null)
					{
						if (destino == "Files")
							destino = "SRVSQL_FILE";
						if (destino == "App")
							destino = "SRVSQL";
					}
					// Maps "App", "Temp" and "Blob" to their table names. The comparison is exact
					// and case-sensitive, so "temp" reaches ServiceFiles unchanged.
					if (table != null)
					{
						if (table == "App")
							table = "W_ARCHIVO";
						if (table == "Temp")
							table = "W_ARCHIVO_TEMP";
						if (table == "Blob")
							table = "W_ARCHIVO_BLOB";
					}
					// Only the exact string "Temporal" switches the type to "*". The default "N"
					// and any other text leave it as "&".
					if (temporal != null)
					{
						if (temporal == "Temporal")
						{
							typeDataBase = "*";
						}
					}
					// As in Upload1, the log line is written once for each file, not once for each
					// request.
					if (log != null)
					{
						if (log == "Log")
							Utils.WriteLogToFile(string.Format("Conexion entrante {0}.", DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss tt")), "");
					}
					// The raw request URI is passed along with the file so that ServiceFiles
					// receives the calling address.
					result = domain.files.ServiceFiles.Upload(buffer, hpf.FileName, Request.RequestUri.AbsoluteUri, null, "Sin-Asignar", false, typeDataBase,destino, table);
				}
				catch (Exception ex)
				{
					errors.Add(new ErrorResult.Error() { message = ex.Message });
				}
			}
			if (errors.Count > 0)
			{
				return new ErrorResult(errors, Request);
			}
			else
			{
				return Ok(result);
			}
		}

		[System.Web.Http.HttpGet, System.Web.Http.HttpPost]
		[System.Web.Http.Route("v1/Service/ViewFile/{id}")]
		[System.Web.Http.Route("api/Service/ViewFile/{id}")]
		public HttpResponseMessage ViewFile(String id)
		{
			// Starts as 200 and is replaced with 404 on any exception. A missing id, a null
			// content array and a null file name therefore all surface as NotFound.
			var result = Request.CreateResponse(HttpStatusCode.OK);
			try
			{
				var data = domain.files.ServiceFiles.Download(id, "SRVSQL_FILE", "W_ARCHIVO");
				string file = data.nameFile;
				// Path.GetExtension returns an empty string for a name with no dot, so such files
				// fall through to the attachment branch.
				string extension = Path.GetExtension(file);
				bool inline = false;
				result.Content = new ByteArrayContent(data.content);
				ContentDispositionHeaderValue contentDisposition = null;
				// The inline disposition is set only if the raw name parses as a header parameter
				// value. A name that is not a valid token leaves PDF, JPG and PNG files without a
				// disposition.
				if (ContentDispositionHeaderValue.TryParse("inline; filename=" + file, out contentDisposition))
				{
					result.Content.Headers.ContentDisposition = contentDisposition;
				}

				// ToUpper makes the extension check case-insensitive, so "scan.Png" is sent as
				// image/png inline.
				if (extension.ToUpper().Equals(".PDF")) {
					result.Content.Headers.ContentType = new MediaTypeHeaderValue("application/pdf");
					inline = true;
				}
				if (extension.ToUpper().Equals(".JPG")) {
					result.Content.Headers.ContentType = new MediaTypeHeaderValue("image/jpeg");
					inline = true;
				}
				if (extension.ToUpper().Equals(".PNG")) {
					result.Content.Headers.ContentType = new MediaTypeHeaderValue("image/png");
					inline = true;
				}
				// Any other type replaces the inline disposition with an attachment and sets an
				// explicit length taken from the stored record instead of the byte array.
				if (!inline)
				{
					result.Content.Headers.ContentDisposition = new ContentDispositionHeaderValue("attachment");
					result.Content.Headers.ContentDisposition.FileName = data.nameFile;
					result.Content.Headers.ContentLength = data.length;
				}
			}
			catch
			{
				result = Request.CreateResponse(HttpStatusCode.NotFound);
			}
			return result;
		}

		[System.Web.Http.HttpGet, System.Web.Http.HttpPost]
		[System.Web.Http.Route("v1/Service/ViewFile2/{id}/{destino?}/{table?}")]
		[System.Web.Http.Route("api/Service/ViewFile2/{id}/{destino?}/{table?}")]
		public HttpResponseMessage ViewFile2(string id = "", string destino = "Files", string table = "App") {
			var result = Request.CreateResponse(HttpStatusCode.OK);
			try
			{
				// After the aliases are mapped, the rest of this action matches ViewFile: headers
				// are chosen by extension, and any failure returns 404.
				if (destino != null)
				{
					if (destino == "Files")
						destino = "SRVSQL_FILE";
					if (destino == "App")
						destino = "SRVSQL";
				}
				if (table != null)
				{
					if (table == "App")
						table = "W_ARCHIVO";
					if (table == "Temp")
						table = "W_ARCHIVO_TEMP";
					if (table == "Blob")
						table = "W_ARCHIVO_BLOB";
				}

				var data = domain.files.ServiceFiles.Download(id,destino, table);

				string file = data.nameFile;
				string extension = Path.GetExtension(file);
				bool inline = false;
				result.Content = new ByteArrayContent(data.content);
				ContentDispositionHeaderValue contentDisposition = null;
				if (ContentDispositionHeaderValue.TryParse("inline; filename=" + file, out contentDisposition))
				{
					result.Content.Headers.ContentDisposition = contentDisposition;
				}

				if (extension.ToUpper().Equals(".PDF")) {
					result.Content.Headers.ContentType = new MediaTypeHeaderValue("application/pdf");
					inline = true;
				}
				if (extension.ToUpper().Equals(".JPG")) {
					result.Content.Headers.ContentType = new MediaTypeHeaderValue("image/jpeg");
					inline = true;
				}
				if (extension.ToUpper().Equals(".PNG")) {
					result.Content.Headers.ContentType = new MediaTypeHeaderValue("image/png");
					inline = true;
				}
				if (!inline)
				{
					result.Content.Headers.ContentDisposition = new ContentDispositionHeaderValue("attachment");
					result.Content.Headers.ContentDisposition.FileName = data.nameFile;
					result.Content.Headers.ContentLength = data.length;
				}
			}
			catch
			{
				result = Request.CreateResponse(HttpStatusCode.NotFound);
			}
			return result;
		}

		[System.Web.Http.HttpGet,System.Web.Http.HttpPost]
		[System.Web.Http.Route("v1/Service/DownloadFile/{id}")]
		[System.Web.Http.Route("api/Service/DownloadFile/{id}")]
		public HttpResponseMessage DownloadFile(String id)
		{
			// The file is always sent as an attachment, whatever its extension, and no content
			// type is set.
			var result = Request.CreateResponse(HttpStatusCode.OK);
			try
			{
				var data = domain.files.ServiceFiles.Download(id, "SRVSQL_FILE", "W_ARCHIVO");
				result.Content = new ByteArrayContent(data.content);

				result.Content.Headers.ContentDisposition = new ContentDispositionHeaderValue("attachment");
				result.Content.Headers.ContentDisposition.FileName = data.nameFile;
				result.Content.Headers.ContentLength = data.length;
			}
			catch
			{
				result = Request.CreateResponse(HttpStatusCode.NotFound);
			}
			return result;
		}

		[System.Web.Http.HttpGet, System.Web.Http.HttpPost]
		[System.Web.Http.Route("v1/Service/DownloadBackup/{id}")]
		[System.Web.Http.Route("api/Service/DownloadBackup/{id}")]
		public HttpResponseMessage DownloadBackup(String id)
		{
			var result = Request.CreateResponse(HttpStatusCode.OK);
			try
			{
				// Identical to DownloadFile except that it calls DownloadBackup on the same
				// connection and table.
				var data = domain.files.ServiceFiles.DownloadBackup(id, "SRVSQL_FILE", "W_ARCHIVO");
				result.Content = new ByteArrayContent(data.content);

				result.Content.Headers.ContentDisposition = new ContentDispositionHeaderValue("attachment");
				result.Content.Headers.ContentDisposition.FileName = data.nameFile;
				result.Content.Headers.ContentLength = data.length;
			}
			catch
			{
				result = Request.CreateResponse(HttpStatusCode.NotFound);
			}
			return result;
		}

		[System.Web.Http.HttpGet, System.Web.Http.HttpPost]
		[System.Web.Http.Route("v1/Service/DownloadTemplate/{id}/{name?}/{empresa?}")]
		[System.Web.Http.Route("api/Service/DownloadTemplate/{id}/{name?}/{empresa?}")]
		public HttpResponseMessage DownloadTemplate(String id,string name = "plantilla", string empresa = "")
		{
			var result = Request.CreateResponse(HttpStatusCode.OK);
			try
			{
				// Covers a route binding that supplies null rather than the default value. A
				// missing name still yields "plantilla.xlsx".
				if (name == null)
					name = "plantilla";

				// The name is given the ".xlsx" suffix here. For example, name "ventas" produces
				// "ventas.xlsx", which is passed to DownloadTemplate together with empresa.
				var data = domain.files.ServiceMasive.DownloadTemplate(id, string.Format("{0}.xlsx", name),empresa);

				result.Content = new ByteArrayContent(data.content);

				result.Content.Headers.ContentDisposition = new ContentDispositionHeaderValue("attachment");
				result.Content.Headers.ContentDisposition.FileName = data.nameFile;
				result.Content.Headers.ContentLength = data.length;
			}
			catch
			{
				result = Request.CreateResponse(HttpStatusCode.NotFound);
			}
			return result;
		}

		[System.Web.Http.HttpGet, System.Web.Http.HttpPost]
		[System.Web.Http.Route("v1/Service/DownloadExcel/{id}")]
		[System.Web.Http.Route("api/Service/DownloadExcel/{id}")]
		public HttpResponseMessage DownloadExcel(String id)
		{
			// The query parameters come from both the form fields and the query string. Any
			// exception, including a duplicate key from GetParams, propagates, because this action
			// has no try/catch.
			var dPrms = GetParams();
			Stream dataStream = domain.client.Utils.GetQueryToExcelDownload(id, dPrms);
			var result = Request.CreateResponse(HttpStatusCode.OK);
			string filename = "";
			// If no "namefile" parameter is present, the download name begins with an underscore,
			// for example "_yyyyMMddHHmmss.xlsx".
			if (dPrms.ContainsKey("namefile")) {
				filename = dPrms["namefile"].ToString();
			}
			// The stream is rewound because StreamContent reads from the current position. A
			// stream left at its end would produce an empty body.
			dataStream.Position = 0;
			result.Content = new StreamContent(dataStream);

			result.Content.Headers.ContentDisposition = new ContentDispositionHeaderValue("attachment");
			// The name takes the form "ventas_yyyyMMddHHmmss.xlsx", using the server's local time.
			result.Content.Headers.ContentDisposition.FileName = filename + "_" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".xlsx";
			result.Content.Headers.ContentType = new MediaTypeHeaderValue("application/vnd.openxmlformats-officedocument.spreadsheetml.sheet.main+xml");
			result.Content.Headers.ContentLength = dataStream.Length;
			return result;
		}

		[System.Web.Http.Route("v1/Service/CreatePDFDocument")]
		[System.Web.Http.Route("api/Service/CreatePDFDocument")]
		[System.Web.Http.HttpPost, System.Web.Http.HttpGet]
		public IHttpActionResult CreatePDFDocument()
		{
			try
			{
				HttpContent content = Request.Content;
				// The body is read synchronously and deserialized with DataContractJsonSerializer.
				// Invalid JSON is caught and returned as an ErrorResult.
				String dataResult = content.ReadAsStringAsync().Result;
				var serializer = new DataContractJsonSerializer(typeof(DocumentoDynamicConfig));
				var ms = new MemoryStream(Encoding.UTF8.GetBytes(dataResult));
				var documentDynamicConfig = (DocumentoDynamicConfig)serializer.ReadObject(ms);
				Dictionary<string, Object> dataQuerys = new Dictionary<string, object>();
				foreach (var mQuery in documentDynamicConfig.querys) {
					// Each query name is first mapped to an empty list. A query that fails or
					// returns no rows therefore still appears in the data, and a duplicate name
					// makes Add throw.
					dataQuerys.Add(mQuery.name,new List<Dictionary<string,object>>());
					// The options are matched by substring, so any argument whose name contains
					// "connectTo" or "modeWork" counts. Only the first match is used. These
					// arguments still travel with the rest of the args into the petition.
					List<ItemPetition> getConnect = mQuery.args.Where(x => x.name.Contains("connectTo")).ToList();
					List<ItemPetition> getModeWork = mQuery.args.Where(x => x.name.Contains("modeWork")).ToList();
					string connect = "";
					string modeWork = "l";
					if (getConnect.Count > 0)
					{
						connect = getConnect[0].value.ToString();
					}
					if (getModeWork.Count > 0)
					{
						modeWork = getModeWork[0].value.ToString();
					}
					// Each query runs as its own ClientRequest with a single petition, so
					// dataExe[0] is the result of that petition.
					ClientRequest clRq = new ClientRequest() { connectTo = connect, petitions = new List<ClientRequest.Petition>() { new ClientRequest.Petition() { items = mQuery.args } } };
					var dataExe = clRq.Execute();
					// When the request reports errors, the entry stays an empty list and the error
					// itself is not returned to the caller.
					if (clRq.errores.Count == 0) {
						// Mode "l" stores all rows. Mode "d" stores only the first row's
						// dictionary, and only when rowsCount is above zero. Any other mode leaves
						// the empty list.
						if (modeWork == "l") {
							dataQuerys[mQuery.name] = dataExe[0].rows;
						}
						if (modeWork == "d") {
							if (dataExe[0].rowsCount > 0) {
								dataQuerys[mQuery.name] = ((List<Dictionary<string, object>>)dataExe[0].rows)[0];
							}
						}
					}
				}
				// The two literal strings are passed through as fixed arguments to
				// CreateFormatPDF. The result object it returns is sent back as JSON.
				var resultFormat = domain.files.ServiceFormats.CreateFormatPDF(documentDynamicConfig.formato, documentDynamicConfig.nombre_documento, "Generador de PDF por Servicio", "Archivos-Temporal", dataQuerys,documentDynamicConfig.papel);
				return Ok(resultFormat);
			}
			catch (Exception ex)
			{
				// The stack trace is included in the error origin.
				return new ErrorResult(new ErrorResult.Error() { message = ex.Message, origin = ex.StackTrace }, Request);
			}
		}

		[System.Web.Http.Route("v1/Service/CreatePDFDocumentWithFile")]
		[System.Web.Http.Route("api/Service/CreatePDFDocumentWithFile")]
		[System.Web.Http.HttpPost,System.Web.Http.HttpGet]
		public HttpResponseMessage CreatePDFDocumentWithFile()
		{
			var result = Request.CreateResponse(HttpStatusCode.OK);
			try
			{
				HttpContent content = Request.Content;
				String dataResult = content.ReadAsStringAsync().Result;
				var serializer = new DataContractJsonSerializer(typeof(DocumentoDynamicConfig));
				var ms = new MemoryStream(Encoding.UTF8.GetBytes(dataResult));
				var documentDynamicConfig = (DocumentoDynamicConfig)serializer.ReadObject(ms);
				Dictionary<string, Object> dataQuerys = new Dictionary<string, object>();
				// The query loop is the same as in CreatePDFDocument. The difference is that the
				// PDF bytes themselves are returned instead of a result object.
				foreach (var mQuery in documentDynamicConfig.querys)
				{
					dataQuerys.Add(mQuery.name, new List<Dictionary<string, object>>());
					List<ItemPetition> getConnect = mQuery.args.Where(x => x.name.Contains("connectTo")).ToList();
					List<ItemPetition> getModeWork = mQuery.args.Where(x => x.name.Contains("modeWork")).ToList();
					string connect = "";
					string modeWork = "l";
					if (getConnect.Count > 0)
					{
						connect = getConnect[0].value.ToString();
					}
					if (getModeWork.Count > 0)
					{
						modeWork = getModeWork[0].value.ToString();
					}
					ClientRequest clRq = new ClientRequest() { connectTo = connect, petitions = new List<ClientRequest.Petition>() { new ClientRequest.Petition() { items = mQuery.args } } };
					var dataExe = clRq.Execute();
					if (clRq.errores.Count == 0)
					{
						if (modeWork == "l")
						{
							dataQuerys[mQuery.name] = dataExe[0].rows;
						}
						if (modeWork == "d")
						{
							if (dataExe[0].rowsCount > 0)
							{
								dataQuerys[mQuery.name] = ((List<Dictionary<string, object>>)dataExe[0].rows)[0];
							}
						}
					}
				}
				// Uses the CreateFormatPDF overload that returns the content and the file name.
				var resultFormat = domain.files.ServiceFormats.CreateFormatPDF(documentDynamicConfig.formato, documentDynamicConfig.nombre_documento, dataQuerys,documentDynamicConfig.papel);

				result.Content = new ByteArrayContent(resultFormat.content);
				ContentDispositionHeaderValue contentDisposition = null;
				// As in ViewFile, the inline disposition is dropped if the generated file name
				// does not parse. The content type is still set to PDF.
				if (ContentDispositionHeaderValue.TryParse("inline; filename=" + resultFormat.nombre_archivo, out contentDisposition))
				{
					result.Content.Headers.ContentDisposition = contentDisposition;
				}
				result.Content.Headers.ContentType = new MediaTypeHeaderValue("application/pdf");
				return result;
				
			}
			catch
			{
				// Any failure here, including a serialization or query error, is reported as 404
				// rather than as an ErrorResult.
				result = Request.CreateResponse(HttpStatusCode.NotFound);
			}
			return result;
		}

		[System.Web.Http.Route("v1/Service/SendPrinter")]
		[System.Web.Http.Route("api/Service/SendPrinter")]
		[System.Web.Http.HttpPost, System.Web.Http.HttpGet]
		public IHttpActionResult SendPrinter()
		{
			try
			{
				// This value caps the total number of insert attempts, not the number of retries
				// after the first attempt.
				int reintentos = 3;
				HttpContent content = Request.Content;
				String dataResult = content.ReadAsStringAsync().Result;
				var serializer = new DataContractJsonSerializer(typeof(DocumentoDynamicConfig));
				var ms = new MemoryStream(Encoding.UTF8.GetBytes(dataResult));
				var documentDynamicConfig = (DocumentoDynamicConfig)serializer.ReadObject(ms);

				List<ClientResponse> clientStatus = new List<ClientResponse>();
				// Each attempt builds and executes a fresh insert. The loop stops at the first
				// attempt with no errors, so clientStatus holds the last attempt either way.
				for (int i = 1; i <= reintentos; i++) {
					clientStatus = SetDataToPrinterService(documentDynamicConfig, dataResult);
					// This assumes Execute returns at least one response. An empty list throws
					// here, and the catch turns that into an ErrorResult.
					if (clientStatus[0].errors.Count == 0) {
						break;
					}
				}
				List<ErrorResult.Error> errors = new List<ErrorResult.Error>();
				if (clientStatus[0].errors.Count > 0)
				{
					// Client errors are copied field by field into ErrorResult errors so that
					// token, number, type and origin are kept.
					foreach (var err in clientStatus[0].errors) {
						errors.Add(new ErrorResult.Error() {
							token = err.token,
							number = err.number,
							type = err.type,
							origin = err.origin,
							message = err.message
						});
					}
					return new ErrorResult(errors,Request);
				}
				else
				{
					return Ok(clientStatus[0]);
				}
			}
			catch (Exception ex)
			{
				return new ErrorResult(new ErrorResult.Error() { message = ex.Message, origin = ex.StackTrace }, Request);
			}
		}

		/// <summary>
		/// Form keys are added before query-string keys. A key present in both makes Dictionary.Add
		/// throw ArgumentException.
		/// </summary>
		private Dictionary<string, object> GetParams()
		{
			Dictionary<string, object> dataResult = new Dictionary<string, object>();
			foreach (string key in HttpContext.Current.Request.Form.AllKeys)
			{
				dataResult.Add(key, HttpContext.Current.Request.Form[key]);
			}
			foreach (string key in HttpContext.Current.Request.QueryString.AllKeys)
			{
				dataResult.Add(key, HttpContext.Current.Request.QueryString[key]);
			}
			return dataResult;
		}
		
		/// <summary>
		/// Builds a single Add petition for the EMPRESA_IMPRESORA_COLA table. The company, printer,
		/// format, copies and paper values come from the deserialized config, and the original JSON
		/// body is stored as PARAMETROS.
		/// </summary>
		List<ClientResponse> SetDataToPrinterService(DocumentoDynamicConfig _documentDynamicConfig, String _jsonContent) {
			ClientRequest cl = new ClientRequest()
			{
				petitions = new List<ClientRequest.Petition>() {
					new ClientRequest.Petition()
					{
						// Uses the TypeActionDB.Add value, cast to int, as the petition type.
						type = (int)TypeActionDB.Add,
						table = "EMPRESA_IMPRESORA_COLA",
						items = new List<ClientRequest.Petition.ItemPetition>()
						{
							new ClientRequest.Petition.ItemPetition()
							{
								// C_COLA is left empty and carries a GetNextId action whose
								// argument names C_EMPRESA and C_IMPRESORA, so its value comes
								// from that action rather than from the config.
								name = "C_EMPRESA",
								value = _documentDynamicConfig.empresa
							},
							new ClientRequest.Petition.ItemPetition()
							{
								name = "C_IMPRESORA",
								value = _documentDynamicConfig.impresora
							},
							new ClientRequest.Petition.ItemPetition()
							{
								name = "C_COLA",
								value = "",
								action = new ClientRequest.Petition.ItemAction() {
									name = "GetNextId",
									args = new List<ItemPetition>() {
										new ClientRequest.Petition.ItemPetition()
										{
											// The column list is a single comma-separated string.
											name = "columns",
											value = "C_EMPRESA,C_IMPRESORA"
										}
									}
								}
							},
							new ClientRequest.Petition.ItemPetition()
							{
								name = "COD_FORMATO",
								value = _documentDynamicConfig.formato
							},
							new ClientRequest.Petition.ItemPetition()
							{
								name = "PARAMETROS",
								value = _jsonContent
							},
							new ClientRequest.Petition.ItemPetition()
							{
								name = "FEC_CREAC",
								value = DateTime.Now
							},
							new ClientRequest.Petition.ItemPetition()
							{
								name = "USU_CREAC",
								value = ""
							},
							new ClientRequest.Petition.ItemPetition()
							{
								name = "IND_ESTADO",
								value = "&"
							},
							new ClientRequest.Petition.ItemPetition()
							{
								name = "CANT_COPIAS",
								value = _documentDynamicConfig.copias
							},
							new ClientRequest.Petition.ItemPetition()
							{
								name = "COD_PAPEL",
								value = _documentDynamicConfig.papel
							}
						}
					}
				}
			};
			// Returns the executor's responses unchanged. SendPrinter reads only the first one.
			return cl.Execute();
		}
	}
}
