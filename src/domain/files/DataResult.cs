/*
 * Generic wrapper that holds one value in its data field.
 */
namespace domain.files
{
	public class DataResult<T>
	{
		public T data;

		public DataResult(T data)
		{
			this.data = data;
		}
	}
}
