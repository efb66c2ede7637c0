/*
 * Carries the caller's key and an exception message to error handlers. The parameterless
 * constructor leaves both null.
 */
namespace GARLAVIO.Crypto
{
	public class EventError
	{
		private string _message;
		private object _key;

		public EventError(object key, string message)
		{
			_message	= message;
			_key		= key;
		}

		public EventError()
		{
		}

		public object Key
		{
			get
			{
				return _key;
			}
		}

		public string Message
		{
			get
			{
				return _message;
			}
		}
	}
}
