/*
 * Renders a text template from App_Data/Formatos as a PDF, one paragraph per template line.
 * Placeholders look like {source.field}. Each source is looked up in data, either as a single
 * dictionary or as a list of dictionaries. The second overload also stores the PDF through
 * ServiceFiles.Upload.
 */
using global.helper;
using iTextSharp.text;
using iTextSharp.text.pdf;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace domain.files
{
	public static class ServiceFormats
	{
		public class FormatResult
		{
			public byte[] content;
			public string nombre_archivo;
		}

		public static FormatResult CreateFormatPDF(string formato, string nombre_documento, Dictionary<string, object> data, string papel)
		{
			var campo = new Regex(@"\{(\w+)\.(\w+)\}");
			var stream = new MemoryStream();
			// Paper size defaults to A4 when none is given.
			var document = new Document(PageSize.GetRectangle(string.IsNullOrEmpty(papel) ? "A4" : papel));
			PdfWriter.GetInstance(document, stream);
			document.Open();
			foreach (var line in File.ReadAllLines(Utils.PathData("Formatos", formato + ".txt")))
			{
				// Only the first list-valued source in a line drives repetition. For example,
				// "{items.name} {head.date}" with items holding 2 rows produces 2 paragraphs, each
				// with the same head.date. Without a list, the single null row produces one
				// paragraph.
				var list = campo.Matches(line).Cast<Match>().Select(x => data.TryGetValue(x.Groups[1].Value, out object value) ? value : null).OfType<List<Dictionary<string, object>>>().FirstOrDefault();
				foreach (var row in list ?? new List<Dictionary<string, object>>() { null })
				{
					document.Add(new Paragraph(campo.Replace(line, x =>
					{
						data.TryGetValue(x.Groups[1].Value, out object source);
						// Fields of the repeating list take the current row; other sources must be
						// dictionaries. Unknown sources or fields give a null value.
						var values = source == list ? row : source as Dictionary<string, object>;
						object value = null;
						values?.TryGetValue(x.Groups[2].Value, out value);
						return value?.ToString();
					})));
				}
			}
			document.Close();
			return new FormatResult() { content = stream.ToArray(), nombre_archivo = Path.ChangeExtension(nombre_documento, ".pdf") };
		}

		public static FileResult CreateFormatPDF(string formato, string nombre_documento, string user, string folder, Dictionary<string, object> data, string papel)
		{
			var format = CreateFormatPDF(formato, nombre_documento, data, papel);
			// Saved to the SRVSQL_FILE connection in table W_ARCHIVO with state "&", and with a
			// backup copy written.
			return ServiceFiles.Upload(format.content, format.nombre_archivo, null, user, folder, false, "&", "SRVSQL_FILE", "W_ARCHIVO");
		}
	}
}
