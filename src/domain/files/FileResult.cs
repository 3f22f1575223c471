/*
 * Carries a stored file's identifier, name, bytes and byte length.
 */
namespace domain.files
{
	public class FileResult
	{
		public string id;
		public string nameFile;
		public byte[] content;
		public long length;
	}
}
