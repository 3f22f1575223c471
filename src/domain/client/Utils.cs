/*
 * Runs a named query file, taking the connection from the optional "connectTo" entry, and writes
 * the reader's rows as an Excel workbook into a memory stream.
 */
using domain.client.Helper;
using MiniExcelLibs;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace domain.client
{
	public static class Utils
	{
		public static Stream GetQueryToExcelDownload(string id, Dictionary<string, object> prms)
		{
			using (var reader = ClientRequest.ExecuteQuery(prms.ContainsKey("connectTo") ? prms["connectTo"].ToString() : "", id, prms))
			{
				var stream = new MemoryStream();
				stream.SaveAs(reader);
				return stream;
			}
		}
	}
}
