/*
 * Executes a batch of client petitions against a named database connection and returns one
 * response per petition, in the same order. Each petition's items become a name-to-value map. An
 * Add petition inserts that map as a row into its table, after any GetNextId actions fill their
 * columns. Any other type runs a SQL file from App_Data/Querys, named by the "query" item, with
 * the whole map as parameters. A failure in one petition is recorded on its own response and in
 * errores, and the loop goes on with the next petition.
 */
using global.helper.Api;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Linq;

namespace domain.client.Helper
{
	public class ClientRequest
	{
		public string connectTo;
		public List<Petition> petitions;
		public List<ErrorResult.Error> errores = new List<ErrorResult.Error>();

		public class Petition
		{
			public int type;
			public string table;
			public List<ItemPetition> items;

			public class ItemPetition
			{
				public string name;
				public object value;
				public ItemAction action;
			}

			public class ItemAction
			{
				public string name;
				public List<ItemPetition> args;
			}

			public class DocumentoDynamicConfig
			{
				public string formato;
				public string nombre_documento;
				public string papel;
				public string empresa;
				public string impresora;
				public int copias;
				public List<ItemAction> querys;
			}
		}

		public List<ClientResponse> Execute()
		{
			var responses = new List<ClientResponse>();
			foreach (var petition in petitions)
			{
				var response = new ClientResponse();
				try
				{
					// Duplicate item names make ToDictionary throw, which is reported as this
					// petition's error.
					var values = petition.items.ToDictionary(x => x.name, x => x.value);
					var rows = new List<Dictionary<string, object>>();
					if (petition.type == (int)TypeActionDB.Add)
					{
						Add(petition, values);
						// The returned map already holds any ids made by GetNextId, because Add
						// writes them back into it.
						rows.Add(values);
					}
					else
					{
						// The "query" value picks the SQL file and is also passed on as a
						// parameter along with the other items.
						using (var reader = ExecuteQuery(connectTo, values["query"].ToString(), values))
						{
							// Each row is keyed by column name and DBNull becomes null, so a
							// result with repeated column names throws.
							while (reader.Read())
								rows.Add(Enumerable.Range(0, reader.FieldCount).ToDictionary(reader.GetName, i => reader.IsDBNull(i) ? null : reader.GetValue(i)));
						}
					}
					response.rows = rows;
					response.rowsCount = rows.Count;
				}
				catch (Exception ex)
				{
					var error = new ErrorResult.Error() { message = ex.Message, origin = ex.Source };
					response.errors.Add(error);
					errores.Add(error);
				}
				responses.Add(response);
			}
			return responses;
		}

		void Add(Petition petition, Dictionary<string, object> values)
		{
			var table = petition.table;
			// One open connection serves both the id lookups and the insert.
			using (var cn = global.helper.Utils.OpenConnection(Connection(connectTo)))
			{
				foreach (var item in petition.items.Where(x => x.action != null && x.action.name == "GetNextId"))
				{
					// Example: for item ID with columns "A,B" on table T, the lookup is SELECT
					// COALESCE(MAX("ID"), 0) + 1 FROM "T" WHERE "A" = @p0 AND "B" = @p1. The id
					// therefore starts at 1 for each new A,B pair, and the result replaces ID in
					// the map. A missing columns arg makes First throw.
					var columns = item.action.args.First(x => x.name == "columns").value.ToString().Split(',');
					values[item.name] = global.helper.Utils.CreateCommand(cn, string.Format("SELECT COALESCE(MAX({0}), 0) + 1 FROM {1} WHERE {2}", global.helper.Utils.Quote(item.name), global.helper.Utils.Quote(table), string.Join(" AND ", columns.Select((x, i) => global.helper.Utils.Quote(x) + " = @p" + i))),
						Parameters(columns.Select(x => values[x]))).ExecuteScalar();
				}
				// Column names and @p placeholders come from the same key order, so the nth column
				// binds to the nth value.
				global.helper.Utils.CreateCommand(cn, string.Format("INSERT INTO {0} ({1}) VALUES ({2})", global.helper.Utils.Quote(table), string.Join(", ", values.Keys.Select(global.helper.Utils.Quote)), string.Join(", ", values.Keys.Select((x, i) => "@p" + i))), Parameters(values.Values)).ExecuteNonQuery();
			}
		}

		public static DbDataReader ExecuteQuery(string connectTo, string query, Dictionary<string, object> values)
		{
			var cn = global.helper.Utils.OpenConnection(Connection(connectTo));
			try
			{
				// CommandBehavior.CloseConnection means disposing the reader closes the
				// connection. If reading the file or opening the reader fails, the catch disposes
				// the connection before rethrowing.
				return global.helper.Utils.CreateCommand(cn, File.ReadAllText(global.helper.Utils.PathData("Querys", query + ".sql")), values).ExecuteReader(CommandBehavior.CloseConnection);
			}
			catch
			{
				cn.Dispose();
				throw;
			}
		}

		static Dictionary<string, object> Parameters(IEnumerable<object> values)
		{
			// Names are positional: values (x, 5) become p0 = x and p1 = 5, and CreateCommand adds
			// the @ prefix.
			return values.Select((x, i) => new { x, i }).ToDictionary(x => "p" + x.i, x => x.x);
		}

		static string Connection(string connectTo)
		{
			// A null or empty name falls back to the SRVSQL connection string.
			return string.IsNullOrEmpty(connectTo) ? "SRVSQL" : connectTo;
		}
	}
}
