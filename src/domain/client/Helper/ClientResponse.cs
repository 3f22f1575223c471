/*
 * Per-petition result with rows, their count and errors; TypeActionDB matches Petition.type.
 */
using global.helper.Api;
using System.Collections.Generic;

namespace domain.client.Helper
{
	public class ClientResponse
	{
		public List<ErrorResult.Error> errors = new List<ErrorResult.Error>();
		public object rows;
		public int rowsCount;
	}

	public enum TypeActionDB
	{
		Query,
		Add
	}
}
