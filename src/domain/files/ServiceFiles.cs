/*
 * Stores uploaded files as database rows and reads them back by id. Upload inserts the name,
 * bytes, size and metadata under a new GUID. Unless sinRespaldo is set, it then writes a disk copy
 * under App_Data/Backup/<table>/<id>. Download returns the bytes from the row, while
 * DownloadBackup takes only the name from the row and reads the bytes from that disk copy.
 */
using global.helper;
using System;
using System.Collections.Generic;
using System.IO;

namespace domain.files
{
	public static class ServiceFiles
	{
		public static FileResult Upload(byte[] content, string name, string url, string user, string folder, bool sinRespaldo, string state, string connection, string table)
		{
			// The GUID is both the row key and the backup file name.
			var result = new FileResult() { id = Guid.NewGuid().ToString(), nameFile = name, length = content.Length };
			using (var cn = Utils.OpenConnection(connection))
			{
				Utils.CreateCommand(cn, "INSERT INTO " + Utils.Quote(table) + " (ID_ARCHIVO, NOMBRE, CONTENIDO, TAMANIO, URL, USUARIO, CARPETA, IND_ESTADO, FEC_CREAC) VALUES (@id, @name, @content, @size, @url, @user, @folder, @state, @date)", new Dictionary<string, object>()
				{
					{ "id", result.id }, { "name", name }, { "content", content }, { "size", content.Length }, { "url", url },
					{ "user", user }, { "folder", folder }, { "state", state }, { "date", DateTime.Now }
				}).ExecuteNonQuery();
			}
			// The row is inserted before the disk copy is written, so a failed write leaves the
			// row in place.
			if (!sinRespaldo)
			{
				var path = BackupPath(result.id, table);
				Directory.CreateDirectory(Path.GetDirectoryName(path));
				File.WriteAllBytes(path, content);
			}
			return result;
		}

		public static FileResult Download(string id, string connection, string table)
		{
			return Read(id, connection, table, false);
		}

		public static FileResult DownloadBackup(string id, string connection, string table)
		{
			return Read(id, connection, table, true);
		}

		static FileResult Read(string id, string connection, string table, bool respaldo)
		{
			using (var cn = Utils.OpenConnection(connection))
			using (var reader = Utils.CreateCommand(cn, "SELECT NOMBRE" + (respaldo ? "" : ", CONTENIDO") + " FROM " + Utils.Quote(table) + " WHERE ID_ARCHIVO = @id", new Dictionary<string, object>() { { "id", id } }).ExecuteReader())
			{
				// An unknown id throws FileNotFoundException carrying the id.
				if (!reader.Read())
					throw new FileNotFoundException(id);
				// A backup read needs the disk copy, which exists only for uploads made without
				// sinRespaldo; otherwise File.ReadAllBytes throws.
				var content = respaldo ? File.ReadAllBytes(BackupPath(id, table)) : (byte[])reader["CONTENIDO"];
				return new FileResult() { id = id, nameFile = reader.GetString(0), content = content, length = content.Length };
			}
		}

		static string BackupPath(string id, string table)
		{
			return Utils.PathData(Path.Combine("Backup", table, id));
		}
	}
}
