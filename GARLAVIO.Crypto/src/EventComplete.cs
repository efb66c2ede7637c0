/*
 * Carries the caller's key object to a completion handler, read-only.
 */
namespace GARLAVIO.Crypto
{
	public class EventComplete
	{

		private object _key;

		public EventComplete(object key)
		{
			_key = key;
		}

		public object Key
		{
			get
			{
				return _key;
			}
		}
	}
}
