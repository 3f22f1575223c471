/*
 * Exports every row of the table or view named by id, for company code C_EMPRESA, on the SRVSQL
 * connection as an Excel workbook. The name is quoted as an identifier.
 */
using global.helper;
using MiniExcelLibs;
using System.Collections.Generic;
using System.IO;

namespace domain.files
{
	public static class ServiceMasive
	{
		public static FileResult DownloadTemplate(string id, string fileName, string empresa)
		{
			using (var cn = Utils.OpenConnection("SRVSQL"))
			using (var reader = Utils.CreateCommand(cn, "SELECT * FROM " + Utils.Quote(id) + " WHERE C_EMPRESA = @C_EMPRESA", new Dictionary<string, object>() { { "C_EMPRESA", empresa } }).ExecuteReader())
			{
				var stream = new MemoryStream();
				stream.SaveAs(reader);
				return new FileResult() { nameFile = fileName, content = stream.ToArray(), length = stream.Length };
			}
		}
	}
}
